// Stand-in for the Android host: graphics (nothing is drawn) and namespaces the app only imports.
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color (int argb) { this.argb = argb; }
		public int ToArgb () => argb;
	}

	public class Bitmap : Java.Lang.Object
	{
		internal Bitmap () { }
		public int Height { get; internal set; }
		public int RowBytes { get; internal set; }
	}

	public static class BitmapFactory
	{
		/// <summary>Nothing is drawn, so nothing is decoded: a PNG, JPEG or GIF gives a bitmap of one row holding all its bytes; other bytes give null.</summary>
		public static Bitmap DecodeStream (Stream stream)
		{
			var m = new MemoryStream ();
			stream.CopyTo (m);
			var b = m.ToArray ();
			bool image = b.Length > 3 && (b [0] == 0x89 && b [1] == 'P' || b [0] == 0xFF && b [1] == 0xD8 || b [0] == 'G' && b [1] == 'I' && b [2] == 'F');
			return image ? new Bitmap { Height = 1, RowBytes = b.Length } : null;
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object { }
}

namespace Android.Webkit
{
	/// <summary>Only here because the app imports this namespace.</summary>
	public class WebChromeClient : Java.Lang.Object { }
}
