// Stand-in for the Android host: graphics (plain objects, nothing is drawn) and web views.
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color (int argb) { this.argb = argb; }
		public static Color White => new Color (-1);
		public int ToArgb () => argb;
	}

	/// <summary>A plain object: its size and the bytes it was decoded from; nothing is drawn into it.</summary>
	public class Bitmap : Java.Lang.Object
	{
		internal byte[] bytes = new byte[0];

		internal Bitmap () { }
		public int Height { get; internal set; }
		public int RowBytes { get; internal set; }

		public static Bitmap CreateBitmap (Bitmap src) => new Bitmap { Height = src.Height, RowBytes = src.RowBytes, bytes = src.bytes };

		/// <summary>Writes back the bytes it was decoded from.</summary>
		public bool Compress (CompressFormat format, int quality, Stream stream)
		{
			stream.Write (bytes, 0, bytes.Length);
			return true;
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat () { }
			public static CompressFormat Png { get; } = new CompressFormat ();
		}
	}

	public static class BitmapFactory
	{
		/// <summary>A file's bytes as DecodeStream takes them; with InJustDecodeBounds only the bounds are set (one row of all bytes).</summary>
		public static Bitmap DecodeFile (string pathName, Options opts)
		{
			if (!File.Exists (pathName))
				return null;
			using (var f = File.OpenRead (pathName)) {
				var b = DecodeStream (f);
				if (opts != null && b != null) {
					opts.OutHeight = b.Height;
					opts.OutWidth = b.RowBytes;
				}
				return opts?.InJustDecodeBounds == true ? null : b;
			}
		}

		/// <summary>A drawable resource: a 1x1 bitmap.</summary>
		public static Bitmap DecodeResource (Android.Content.Res.Resources res, int id) => new Bitmap { Height = 1, RowBytes = 4 };

		/// <summary>Nothing is drawn, so nothing is decoded: a PNG, JPEG or GIF gives a bitmap of one row holding all its bytes; other bytes give null.</summary>
		public static Bitmap DecodeStream (Stream stream)
		{
			var m = new MemoryStream ();
			stream.CopyTo (m);
			var b = m.ToArray ();
			bool image = b.Length > 3 && (b [0] == 0x89 && b [1] == 'P' || b [0] == 0xFF && b [1] == 0xD8 || b [0] == 'G' && b [1] == 'I' && b [2] == 'F');
			return image ? new Bitmap { Height = 1, RowBytes = b.Length, bytes = b } : null;
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int OutHeight { get; internal set; }
			public int OutWidth { get; internal set; }
		}
	}

	/// <summary>A font from the app's assets; not loaded (nothing is drawn), so a missing file is no error.</summary>
	public class Typeface : Java.Lang.Object
	{
		Typeface () { }
		public static Typeface CreateFromAsset (Android.Content.Res.AssetManager mgr, string path) => new Typeface ();
	}

	public class Matrix : Java.Lang.Object
	{
		public void SetTranslate (float dx, float dy) { }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object { }
}

namespace Android.Webkit
{
	public class WebChromeClient : Java.Lang.Object
	{
		public virtual bool OnConsoleMessage (ConsoleMessage consoleMessage) => false;
	}

	public class ConsoleMessage : Java.Lang.Object
	{
		ConsoleMessage () { }
		public string Message () => "";
		public int LineNumber () => 0;
		public string SourceId () => "";
	}
}
