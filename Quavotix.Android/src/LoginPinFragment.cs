/*
 * Login screen where the user enters the code sent by email. The code is checked, together with
 * the receipt token saved in settings, on a background task. The result comes back on the main
 * thread and either finishes login or shows an invalid-code dialog. When the screen is opened from
 * an email link that carries a code, it fills in and submits that code by itself after a short
 * delay.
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
using System.Timers;
using IxveZa;

namespace Quavotix.Android
{
	public class LoginPinFragment : global::Android.Support.V4.App.Fragment
	{
		EditText mPinEditText;
		Button mOkButton;

		AlertDialog mDialog;
		bool loadingFromEmailRedirect = false;

		public LoginPinFragment ()
		{
		}

		/// <summary>
		/// A non-null code means the screen was reached through the email link, and OnCreateView
		/// uses it to submit automatically.
		/// </summary>
		public static LoginPinFragment NewInstance (string email, string code)
		{
			var fragment = new LoginPinFragment ();
			
			var args = new Bundle ();
			args.PutString ("email", email);
			args.PutString ("code", code);
			fragment.Arguments = args;

			return fragment;
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			var view = inflater.Inflate (Resource.Layout.LoginPinFragment, container, false);

			mPinEditText = view.FindViewById<EditText> (Resource.Id.pinEditText);
			mPinEditText.TextChanged += PinEditText_HandleTextChanged;
			mOkButton = view.FindViewById<Button> (Resource.Id.okButton);
			mOkButton.Click += OkButton_HandleClick;

			var argEmail = Arguments.GetString ("email");
			view.FindViewById<TextView> (Resource.Id.emailLbl).Text = argEmail;
			view.FindViewById (Resource.Id.resendCodeBtn).Click += ResendButton_HandleClick;

			var code = Arguments.GetString ("code");
			if (code != null) {
				AppServices.TrackingService.Event ("signup_email_redirect_to_app");

				//After 0.5 seconds simulate a button press
				var t = new Timer ();
				t.Interval = 500;
				t.AutoReset = false;
				t.Elapsed += delegate {
					Activity.RunOnUiThread (() => {
						loadingFromEmailRedirect = true;
						mPinEditText.Text = code;
						mOkButton.Enabled = true;
						VerifyCode ();
					});
				};
				t.Enabled = true;
			}

			return view;
		}

		public override void OnStop ()
		{
			base.OnStop ();

			// Only a failed verification stores a dialog here. Dismissing it on stop keeps it from
			// outliving the visible screen.
			if (mDialog != null) {
				mDialog.Dismiss ();
				mDialog = null;
			}
		}

		void PinEditText_HandleTextChanged (object sender, TextChangedEventArgs e)
		{
			mOkButton.Enabled = Validation.IsValidPin (mPinEditText.Text);
		}

		void OkButton_HandleClick (object sender, EventArgs e)
		{
			VerifyCode ();
		}

		void ResendButton_HandleClick (object sender, EventArgs e)
		{
			var activity = (LoginActivity)Activity;
			// Resending goes back to the previous screen, where the email can be submitted again.
			activity.NavMgr.Back ();
		}

		void VerifyCode ()
		{
			var receiptToken = ClSettings.Instance.LoginCodeReceiptToken;
			var code = mPinEditText.Text;
			var progress = ProgressDialog.Show (Activity, null, "Verifying Code...", true, false);

			ClTask.Run<ClEmployee> (() => {
				AppServices.TrackingService.Event ("login_with_code");
				return AppServices.AuthService.LoginWithCode(Arguments.GetString ("email"), receiptToken, code);
			}).ContinueWith(t => {
				if (t.IsFaulted) {
					progress.Dismiss ();
					if (loadingFromEmailRedirect) {
						AppServices.TrackingService.Event ("signup_email_invalid_code");
					} else {
						AppServices.TrackingService.Event ("user entered invalid code");
					}
					// The flag is cleared so that later manual attempts are tracked as
					// user-entered codes.
					loadingFromEmailRedirect = false;
					mDialog = DialogUtils.ShowDialog (Activity, Resource.String.signup_verification_code_invalid, Resource.String.signup_verification_code_invalid_message);
				} else {
					AppServices.TrackingService.Event ("signup_email_valid_code");
					// The receipt token is cleared after a successful login so it is not used
					// again.
					ClSettings.Instance.LoginCodeReceiptToken = null;
					progress.Dismiss ();
					((LoginActivity)Activity).NavMgr.LoginSuccess (t.Result.NewUser);
				}
			}, System.Threading.CancellationToken.None, TaskContinuationOptions.None, AppServices.MainThreadScheduler);
		}
	}
}
