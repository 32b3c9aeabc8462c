/*
 * Enumerates eight button kinds, Call through Edit, numbered zero to seven in order.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Quavotix.Android
{
	public enum HorizontalButtonsButtonType
	{
		Call = 0,
		PSTN = 1,
		Message = 2,
		ConfCall = 3,
		Profile = 4,
		GroupMembers = 5,
		Leave = 6,
		Edit = 7
	}
}
