/*
 * Login screen where the user enters an email address to receive a login code. The OK button is
 * enabled only while the text is a valid email. Pressing it shows a blocking progress dialog and
 * asks the auth service for a code on a background task. Back on the main thread, it either moves
 * to the PIN screen or shows an error dialog chosen by the kind of failure.
 */
using System;
using System.Text;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Text;
using System.Threading.Tasks;
using IxveZa;

namespace Quavotix.Android
{
	public class LoginEmailFragment : global::Android.Support.V4.App.Fragment
	{
		EditText mEmailEditText;
		Button mOkButton;

		public LoginEmailFragment ()
		{
		}

		/// <summary>
		/// The email is stored in the arguments bundle, and OnCreateView reads it back to prefill
		/// the field.
		/// </summary>
		public static LoginEmailFragment NewInstance (string email)
		{
			var fragment = new LoginEmailFragment ();
			
			var args = new Bundle ();
			args.PutString ("email", email);
			fragment.Arguments = args;

			return fragment;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var view = inflater.Inflate (Resource.Layout.LoginEmailFragment, container, false);

			mEmailEditText = view.FindViewById<EditText> (Resource.Id.emailEditText);
			mEmailEditText.Text = Arguments.GetString ("email");
			mEmailEditText.TextChanged += EmailEditText_HandleTextChanged;
			mOkButton = view.FindViewById<Button> (Resource.Id.okButton);
			mOkButton.Click += OkButton_HandleClick;
			mOkButton.Enabled = Validation.IsValidEmail (mEmailEditText.Text);

			view.FindViewById<TextView> (Resource.Id.version).Text = Platform.AppVersion + " | " + AppServices.Environment;

			return view;
		}

		void EmailEditText_HandleTextChanged (object sender, TextChangedEventArgs e)
		{
			mOkButton.Enabled = Validation.IsValidEmail (mEmailEditText.Text);
		}

		void OkButton_HandleClick (object sender, EventArgs e)
		{
			AppServices.TrackingService.Event ("signup_email_button_pressed");
			Register (mEmailEditText.Text);
		}

		void Register (string email)
		{
			// The dialog is indeterminate and cannot be cancelled, so the user waits until the
			// continuation dismisses it.
			var progress = ProgressDialog.Show (Activity, null, "Sending Email", true, false);

			ClTask.Run (() => {
				AppServices.AuthService.RequestLoginCode (email);
			}).ContinueWith (t => {
				if (t.IsFaulted) {
					progress.Dismiss ();
					
					// Faults arrive wrapped in an AggregateException. Flattening it and taking the
					// inner exception gives the failure the service raised.
					var ex = t.Exception.Flatten ().InnerException;
					var exType = ex.GetType ();

					// These are exact type checks, so a subclass of either exception falls to the
					// generic try-again branch. A SignupException with a reason other than
					// whitelist miss or blacklist only dismisses the progress dialog and shows
					// nothing else.
					if (exType == typeof(SignupException)) {
						var se = (SignupException)ex;
						if (se.Reason == SignupExceptionReason.WhitelistMiss || se.Reason == SignupExceptionReason.Blacklisted) {
							if (se.Reason == SignupExceptionReason.Blacklisted) {
								AppServices.TrackingService.Event ("signup_error_blacklist");
							} 
							if (se.Reason == SignupExceptionReason.WhitelistMiss) {
								AppServices.TrackingService.Event ("signup_error_not_whitelist");
							}

							DialogUtils.ShowDialog (Activity, Resource.String.not_whitelisted_title, Resource.String.not_whitelisted_msg);
						}
					} else if (exType == typeof(System.Net.WebException)) {
						AppServices.TrackingService.Event ("signup_error_failed");
						DialogUtils.ShowDialog (Activity, Resource.String.signup_failed, Resource.String.signup_failed_message);
					} else {
						AppServices.TrackingService.Event ("signup_error_failed");
						DialogUtils.ShowDialog (Activity, Resource.String.signup_failed, Resource.String.signup_failed_try_again);
					}
				} else {
					AppServices.TrackingService.Event ("signup_email_verify");
					AppServices.TrackingService.Event ("signup_email_sent");
					Toast.MakeText (Activity, "Sent!", ToastLength.Short).Show ();
					var activity = (LoginActivity)Activity;
					activity.NavMgr.GoToPinFragment (null);
					progress.Dismiss ();
				}
			}, System.Threading.CancellationToken.None, TaskContinuationOptions.None, AppServices.MainThreadScheduler);
		}
	}
}
