/*
 * Declares an empty class whose only member is a parameterless constructor.
 */
using Android.Graphics;
using Android.Content;
using Android.Widget;

namespace Quavotix.Android
{
	public class Style
	{
		public Style ()
		{

		}
	}
}
