/*
 * Adds SetTypeface to TextView, applying the shared cached font; when none loads, the current font
 * stays.
 */
using Android.Widget;
using Java.Lang;

namespace Quavotix.Android
{
	public static class TextViewExtensions
	{
		public static void SetTypeface (this TextView textView, TypefaceType type)
		{
			var typeFace = Typefaces.GetInstance ().GetTypeface (textView.Context, type);
			if (typeFace != null)
			{
				textView.Typeface = typeFace;
			}
		}
	}
}
