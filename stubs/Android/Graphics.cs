// Stand-in for the Android host: graphics (bitmaps hand on to SkiaSharp; nothing is drawn) and web views.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;

		public Color (int argb) { this.argb = argb; }
		public static Color White => new Color (-1);
		public int ToArgb () => argb;
	}

	/// <summary>Pixels held by SkiaSharp: decoded, cropped, scaled and encoded for real; nothing is drawn into it.</summary>
	public class Bitmap : Java.Lang.Object
	{
		internal readonly SKBitmap pixels;

		internal Bitmap (SKBitmap pixels) { this.pixels = pixels; }
		public int Width => pixels.Width;
		public int Height => pixels.Height;
		public int RowBytes => pixels.RowBytes;

		public static Bitmap CreateBitmap (Bitmap src) => new Bitmap (src.pixels.Copy ());

		/// <summary>The width x height part at x, y; it must lie inside the source.</summary>
		public static Bitmap CreateBitmap (Bitmap source, int x, int y, int width, int height)
		{
			var part = new SKBitmap ();
			if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height || !source.pixels.ExtractSubset (part, SKRectI.Create (x, y, width, height)))
				throw new ArgumentException ($"{x},{y} {width}x{height} is not inside the {source.Width}x{source.Height} bitmap");
			return new Bitmap (part.Copy ());
		}

		public bool Compress (CompressFormat format, int quality, Stream stream) => pixels.Encode (stream, format.format, quality);

		public sealed class CompressFormat : Java.Lang.Object
		{
			internal readonly SKEncodedImageFormat format;

			CompressFormat (SKEncodedImageFormat format) { this.format = format; }
			public static CompressFormat Png { get; } = new CompressFormat (SKEncodedImageFormat.Png);
		}
	}

	/// <summary>Not read: no nine-patch padding is reported.</summary>
	public class Rect : Java.Lang.Object { }

	public static class BitmapFactory
	{
		/// <summary>Null when the file is missing or no image.</summary>
		public static Bitmap DecodeFile (string pathName, Options opts)
		{
			if (!File.Exists (pathName))
				return null;
			using (var f = File.OpenRead (pathName))
				return DecodeStream (f, null, opts);
		}

		/// <summary>A drawable resource: a 1x1 bitmap (drawables are not loaded).</summary>
		public static Bitmap DecodeResource (Android.Content.Res.Resources res, int id) => new Bitmap (new SKBitmap (1, 1));

		public static Bitmap DecodeStream (Stream stream) => DecodeStream (stream, null, null);

		/// <summary>As Android: the size goes to the options (-1 when it is no image), InJustDecodeBounds decodes nothing,
		/// and InSampleSize (taken down to a power of 2) scales the image down by that factor.</summary>
		public static Bitmap DecodeStream (Stream stream, Rect outPadding, Options opts)
		{
			using (var codec = SKCodec.Create (stream)) {
				int n = 1;
				while (n * 2 <= (opts?.InSampleSize ?? 1))
					n *= 2;
				var size = codec == null ? new SKSizeI (-1, -1) : new SKSizeI (Math.Max (1, codec.Info.Width / n), Math.Max (1, codec.Info.Height / n));
				if (opts != null) {
					opts.OutWidth = size.Width;
					opts.OutHeight = size.Height;
				}
				if (codec == null || opts?.InJustDecodeBounds == true)
					return null;
				var full = SKBitmap.Decode (codec);
				return full == null ? null : new Bitmap (n == 1 ? full : full.Resize (size, new SKSamplingOptions (SKFilterMode.Linear)));
			}
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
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
