using System;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Quavotix.Android
{
	/// <summary>
	/// Bitmap and drawable helpers. The square form is a centre crop; the round and tinted forms
	/// are copies of their source, and the view that shows them does the shaping.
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
		/// For the square picture slot, the middle square; null stays null.
		/// </summary>
		public static Bitmap GetSquareBitmap (Bitmap bitmap)
		{
			if (bitmap == null)
				return null;
			int size = Math.Min (bitmap.Width, bitmap.Height);
			return Bitmap.CreateBitmap (bitmap, (bitmap.Width - size) / 2, (bitmap.Height - size) / 2, size, size);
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
			return decodeSampled (options => BitmapFactory.DecodeFile (path, options), width, height);
		}

		public static Bitmap decodeSampledBitmapFromUri (ContentResolver resolver, global::Android.Net.Uri uri, int width, int height)
		{
			return decodeSampled (options => {
				using (var stream = resolver.OpenInputStream (uri)) {
					return BitmapFactory.DecodeStream (stream, null, options);
				}
			}, width, height);
		}

		/// <summary>
		/// Reads the bounds first, then decodes at the largest power of 2 reduction that still covers
		/// the slot: 1000 x 750 for 320 x 320 decodes at half size, 500 x 375.
		/// </summary>
		static Bitmap decodeSampled (Func<BitmapFactory.Options, Bitmap> decode, int width, int height)
		{
			var options = new BitmapFactory.Options { InJustDecodeBounds = true };
			decode (options);
			options.InSampleSize = 1;
			while (options.OutWidth / (options.InSampleSize * 2) >= width && options.OutHeight / (options.InSampleSize * 2) >= height)
				options.InSampleSize *= 2;
			options.InJustDecodeBounds = false;
			return decode (options);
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
