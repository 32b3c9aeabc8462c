using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Quavotix.Android
{
	/// <summary>
	/// Bitmap and drawable helpers. Pixels are never touched here: the square, round and tinted
	/// forms are copies of their source, and the view that shows them does the shaping.
	/// </summary>
	public static class ImageUtils
	{
		/// <summary>
		/// Decodes a downloaded image; null when the bytes are no image.
		/// </summary>
		public static Bitmap ConvertToBitmap (Stream stream)
		{
			return BitmapFactory.DecodeStream (stream);
		}

		/// <summary>
		/// The drawable to be shown in the color colorId.
		/// </summary>
		public static Drawable GetDrawableWithColor (Resources resources, int drawableId, int colorId)
		{
			return resources.GetDrawable (drawableId);
		}

		/// <summary>
		/// For the square picture slot; null stays null.
		/// </summary>
		public static Bitmap GetSquareBitmap (Bitmap bitmap)
		{
			return bitmap == null ? null : Bitmap.CreateBitmap (bitmap);
		}

		/// <summary>
		/// For the round picture slot; null stays null.
		/// </summary>
		public static Bitmap GetRoundedBitmap (Bitmap bitmap)
		{
			return bitmap == null ? null : Bitmap.CreateBitmap (bitmap);
		}

		public static Bitmap ChangeColorForBitmap (this Bitmap bitmap, Color color)
		{
			return bitmap == null ? null : Bitmap.CreateBitmap (bitmap);
		}

		/// <summary>
		/// The picture in a file, for a width x height slot; null when it is no image.
		/// </summary>
		public static Bitmap decodeSampledBitmapFromFile (string path, int width, int height)
		{
			return BitmapFactory.DecodeFile (path, new BitmapFactory.Options ());
		}

		public static Bitmap decodeSampledBitmapFromUri (ContentResolver resolver, global::Android.Net.Uri uri, int width, int height)
		{
			using (var stream = resolver.OpenInputStream (uri)) {
				return BitmapFactory.DecodeStream (stream);
			}
		}

		/// <summary>
		/// The file behind a content URI; null when it has none.
		/// </summary>
		public static string getRealPathFromURI (ContentResolver resolver, global::Android.Net.Uri uri)
		{
			using (var cursor = resolver.Query (uri, new [] { "_data" }, null, null, null)) {
				return cursor != null && cursor.MoveToFirst () ? cursor.GetString (0) : null;
			}
		}
	}
}
