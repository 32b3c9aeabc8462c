/*
 * Login screen that lists the device's Google accounts and signs in with the one the user taps. A
 * tap shows a progress dialog and asks AccountManager for an OAuth token. AccountManager then
 * calls Run, which sends the token and account email to the sign-up service in the background.
 * Back on the main thread, Run either reports success to the login navigation or shows an error
 * dialog. The not-listed button switches to the email login screen.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Accounts;
using Android.Util;
using Android.Provider;
using Android.Database;
using Android.Content.Res;
using Android.Webkit;
using IxveZa;

namespace Quavotix.Android
{
	public class LoginGoogleFragment : global::Android.Support.V4.App.Fragment, IAccountManagerCallback
	{
		
		/// <summary>
		/// OAuth2 scope string that asks for contacts feed, profile and email access in one token.
		/// </summary>
		const string Scope = "oauth2:https://www.google.com/m8/feeds/ https://www.googleapis.com/auth/userinfo.profile https://www.googleapis.com/auth/userinfo.email";
		
		global::Android.Accounts.AccountManager mAccountManager;
		Account[] mAccounts;
		ProgressDialog mProgress;

		public static LoginGoogleFragment NewInstance (Account[] accounts)
		{
			var frag = new LoginGoogleFragment ();

			var args = new Bundle ();
			args.PutParcelableArray ("accounts", accounts);
			frag.Arguments = args;

			return frag;
		}

		public override global::Android.Views.View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			mAccountManager = global::Android.Accounts.AccountManager.Get(Activity.BaseContext);

			// The accounts come out of the bundle as parcelables and are cast back to Account.
			// mAccounts keeps the same order as the names shown below, so a row position indexes
			// it directly.
			mAccounts = Arguments.GetParcelableArray ("accounts").Select(p => (Account)p).ToArray();
			var view = inflater.Inflate (Resource.Layout.GoogleSignIn, container, false);

			view.FindViewById (Resource.Id.notListedButton).Click += NotListedButton_HandleClick;

			var googleAccountsList = view.FindViewById<ListView> (Resource.Id.googleAccountsList);

			var accountNames = mAccounts.Select(a => a.Name).ToArray();
			var adapter = new ArrayAdapter (Activity, Resource.Layout.GoogleSignInRow, Resource.Id.name, accountNames);
			googleAccountsList.Adapter = adapter;
			googleAccountsList.ItemClick += GoogleAccountsList_HandleItemClick;


			view.FindViewById<TextView> (Resource.Id.version).Text = Platform.AppVersion + " | " + AppServices.Environment;

			return view;
		}

		void GoogleAccountsList_HandleItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// The dialog is kept in a field because Run, which AccountManager calls later, updates
			// and dismisses it.
			mProgress = ProgressDialog.Show (Activity, null, Resources.GetString (Resource.String.sending), true, false);
			// Passing the activity lets AccountManager show any account prompt itself. This
			// fragment gets the result through Run.
			mAccountManager.GetAuthToken (mAccounts [e.Position], Scope, null, Activity, this, null);
		}
		
		void NotListedButton_HandleClick (object sender, EventArgs e)
		{
			var activity = (LoginActivity)Activity;
			activity.NavMgr.GoToEmailFragment (false);
		}

		void ShowErrorDialog (int msgId, Action action)
		{
			DialogUtils.ShowDialog (Activity, Resource.String.signup_failed, msgId, action);
		}

		public void Run (IAccountManagerFuture future)
		{
			mProgress.SetMessage("Logging in...");
			
			ClTask.Run (() => {
				// Reading Result blocks until the token request finishes, so it is done inside the
				// background task.
				var bundle = (Bundle)future.Result;
				var authtoken = bundle.GetString (AccountManager.KeyAuthtoken);
				var emailAddress = bundle.GetString ("authAccount");
				
				var request = new GmailOAuthRequest {
					EmailAddress = emailAddress,
					AccessToken = authtoken
				};
				return AppServices.AuthService.OAuthSignup (request);
			}).ContinueWith (t => {
				if (t.IsFaulted) {
					mProgress.Dismiss();
					
					var ex = t.Exception.Flatten ().InnerException;
					var exType = ex.GetType ();
					
					// Whitelist and blacklist rejections get their own dialog. Every other
					// failure, including other sign-up reasons, gets the generic try-again dialog.
					if (exType == typeof(SignupException)) {
						var se = ex as SignupException;
						if (se.Reason == SignupExceptionReason.WhitelistMiss || se.Reason == SignupExceptionReason.Blacklisted) {
							DialogUtils.ShowDialog (Activity, Resource.String.not_whitelisted_title, Resource.String.not_whitelisted_msg);
							return;
						} 
						
					} 
					DialogUtils.ShowDialog (Activity, Resource.String.signup_failed, Resource.String.signup_failed_try_again);
					
				} else {
					AppServices.TrackingService.Event ("signup_google_login_success");
					mProgress.Dismiss();
					((LoginActivity)Activity).NavMgr.LoginSuccess (t.Result.NewUser);
				}
			}, AppServices.MainThreadScheduler);
		}
	}
}
