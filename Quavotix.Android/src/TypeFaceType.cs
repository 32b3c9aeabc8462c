/*
 * Names font styles, each mapped by Typefaces to an asset path.
 */
using Android.Graphics;

namespace Quavotix.Android
{
	public enum TypefaceType
	{
		Light = 0,
        UltraLight,
		Regular,
		Condensed,
		Italic,
		Bold,
		BoldCondensed
	}
}
