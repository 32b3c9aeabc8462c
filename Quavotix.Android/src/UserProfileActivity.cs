/*
 * Shows one employee's profile, taken from the starting intent, and closes at once when none was
 * passed. Presence is drawn on a dot view and kept current by a handler on the shared presence
 * service, added in OnCreate and removed in OnDestroy. Email and phone rows are hidden when they
 * don't apply, and otherwise open a mail chooser or place a call when tapped.
 */
using System;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Net;

using IxveZa;

namespace Quavotix.Android
{
	[Activity (Label = "UserProfileActivity")]			
	public class UserProfileActivity : BaseActivity
	{
		public class UserProfileActivityArgs
		{
			public ClEmployee Employee;
		}

		private ClEmployee mEmployee;
		private EventHandler<EmployeeUpdateEventArgs> mPresenceUpdateHandler;

		public UserProfileActivity ()
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			RequestWindowFeature (WindowFeatures.NoTitle);

			SetContentView (Resource.Layout.user_profile);

			var args = IntentEx.GetObject<UserProfileActivityArgs>(Intent);

			// Finishing here returns before the presence handler is added or tracking is recorded.
			if (args == null || args.Employee == null) {
				Finish ();
				return;
			}

			mEmployee = args.Employee;

			SetupHeader (mEmployee.GetDisplayName ());

			var presenceDot = FindViewById<View> (Resource.Id.employee_presenceDotView);
			ViewHelper.UpdateWithPresence (presenceDot, mEmployee, false);
			// The handler is kept so OnDestroy can take it off the shared presence service, which
			// would otherwise hold this activity and its dot view for as long as it lives.
			mPresenceUpdateHandler = (sender, e) => 
			{
				// Updates that do not include this employee are ignored.
				if (e.Employees.Contains(mEmployee))
				{
					// RunOnUiThread moves the dot update onto the UI thread, where Android views
					// must be changed.
					RunOnUiThread(() => 
					{
						ViewHelper.UpdateWithPresence(presenceDot, mEmployee, false);
					});
				}
			};
			AppServices.PresenceService.EmployeeUpdate += mPresenceUpdateHandler;

			var profileImageView = FindViewById<ProfileImageView> (Resource.Id.employee_profileImage);
			profileImageView.ShowPresence = false;
			profileImageView.UpdateEmployee (mEmployee, true);

			var titleTextView = FindViewById<TextView> (Resource.Id.employee_titleTextView);
			titleTextView.Text = mEmployee.Title;

			var statusTextView = FindViewById<TextView> (Resource.Id.employee_statusTextView);
			statusTextView.Text = mEmployee.GetDisplayStatus ();

			// SMS-only users have no email row.
			if (mEmployee.IsSmsOnlyUser ())
			{
				FindViewById<View> (Resource.Id.emailSection).Visibility = ViewStates.Gone;
			}
			else
			{
				var emailTextView = FindViewById<TextView> (Resource.Id.employee_emailTextView);
				emailTextView.Text = mEmployee.EmailAddress;
				emailTextView.Click += (sender, e) =>
				{
					var emailIntent = new Intent (Intent.ActionSend);							
					emailIntent.SetType ("message/rfc822");
					emailIntent.PutExtra (Intent.ExtraEmail, new string[] { mEmployee.EmailAddress });
	
					// If no app can handle the mail intent, the tap does nothing.
					try
					{
						StartActivity (Intent.CreateChooser (emailIntent, "Send mail..."));
					}
					catch (global::Android.Content.ActivityNotFoundException)
					{
					}
				};
			}

			if (string.IsNullOrWhiteSpace (mEmployee.PhoneNumber))
			{
				FindViewById<View> (Resource.Id.phoneSection).Visibility = ViewStates.Gone;
			}
			else
			{
				var callButton = FindViewById<TextView> (Resource.Id.employee_phoneTextView);
				callButton.Text = mEmployee.PhoneNumber.GetPrettyPhoneNumber();
				callButton.Click += (sender, e) =>
				{
					// ActionCall places the call directly rather than opening the dialer; the row
					// shows the pretty number while the intent uses the dial URL form.
					var callIntent = new Intent(Intent.ActionCall);
					callIntent.SetData (global::Android.Net.Uri.Parse (mEmployee.PhoneNumber.GetDialPhoneUrl()));
					StartActivity (callIntent);					
				};
			}

			// Recorded only when a profile is actually shown.
			AppServices.TrackingService.View("profile");
		}

		protected override void OnDestroy ()
		{
			// After an early Finish in OnCreate the handler is still null here.
			AppServices.PresenceService.EmployeeUpdate -= mPresenceUpdateHandler;
			base.OnDestroy ();
		}
	}
}
