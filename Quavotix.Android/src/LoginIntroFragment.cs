/*
 * Shows the login intro screen, with the app version and ClEnvironment.Prod. Its connect button
 * moves forward to the Google account step, which skips to email entry when no eligible account
 * exists.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using IxveZa;


namespace Quavotix.Android
{
	public class LoginIntroFragment : global::Android.Support.V4.App.Fragment
	{
		public LoginIntroFragment()
		{
		}

		public static LoginIntroFragment NewInstance()
		{
			return new LoginIntroFragment ();
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			View v = inflater.Inflate (Resource.Layout.login_intro, container, false);

			v.FindViewById (Resource.Id.login_intro_connect_button).Click += HandleGoogleButtonClick;
			// The label reads the app version, a bar, then the text of ClEnvironment.Prod.
			v.FindViewById<TextView> (Resource.Id.login_version_text).Text = Platform.AppVersion + " | " + ClEnvironment.Prod.ToString();
			return v;
		}

		/// <summary>
		/// This assumes the fragment is hosted by LoginActivity, whose NavMgr was set in OnCreate.
		/// </summary>
		private void HandleGoogleButtonClick( object sender, EventArgs e)
		{
			((LoginActivity)Activity).NavMgr.GoToGoogleFragment (false);
		}
	}
}
