using System.IO;
using Android.Graphics;

namespace Quavotix.Android
{
	public static class ImageUtils
	{
		/// <summary>
		/// Decodes a downloaded image; null when the bytes are no image.
		/// </summary>
		public static Bitmap ConvertToBitmap (Stream stream)
		{
			return BitmapFactory.DecodeStream (stream);
		}
	}
}
