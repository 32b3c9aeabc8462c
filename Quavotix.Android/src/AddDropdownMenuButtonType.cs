/*
 * Enumerates four button kinds, Call through Group, numbered zero to three.
 */
using Android.Views;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace Quavotix.Android
{
	public enum AddDropdownMenuButtonType
	{
		Call = 0,
		Message = 1,
		ConfCall = 2,
		Group = 3
	}
}
