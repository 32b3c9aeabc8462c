/*
 * Builds an alert dialog from string resource ids for the title and message, adds a single OK
 * button, and shows it before handing it back to the caller.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.App;
using Android.Widget;
using Android.Graphics;

using IxveZa;

namespace Quavotix.Android
{
	public class DialogUtils
	{
		public DialogUtils ()
		{
		}

		/// <summary>
		/// The OK button runs the optional action before dismissing; a null action only dismisses.
		/// </summary>
		public static AlertDialog ShowDialog(Activity activity, int titleId, int msgId, Action action = null)
		{
			AlertDialog.Builder builder = new AlertDialog.Builder(activity);
			builder.SetTitle (titleId);
			builder.SetMessage (msgId);
			AlertDialog dialog = builder.Create ();
			// The button is added to the created dialog rather than through the builder, so the
			// handler can capture the dialog variable and dismiss it.
			dialog.SetButton (activity.Resources.GetString (Resource.String.dialog_button_okay), (sender, e) => {
				if (action != null)
				{
					action();
				}
				dialog.Dismiss();
			});
			dialog.Show ();

			// The dialog is already showing when returned, so a caller can still dismiss it early.
			return dialog;
		}
	}
}
