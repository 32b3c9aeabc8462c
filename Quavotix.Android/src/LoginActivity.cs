/*
 * Hosts the login flow, which swaps fragments in one container: Google account choice, then email
 * entry, then PIN entry. An https link to the login path, or any launch, is handled in
 * OnPostResume. The activity goes to PIN entry when a login code receipt token exists and to
 * account choice otherwise. NavigationManager keeps the current step and each step's fragment so
 * Back can return to earlier fragments. LoginSuccess loads the employee list, then opens
 * MainActivity.
 */
using System;
using System.Linq;
using System.Net.Mail;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Android.Util;
using Android.Accounts;
using IxveZa;


namespace Quavotix.Android
{
	[Activity (Theme = "@style/Theme.Quavotix", 
		         ScreenOrientation = ScreenOrientation.Portrait, LaunchMode=LaunchMode.SingleTask,
				WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustResize)]	
	[IntentFilter( new[]{ Intent.ActionView },
		Categories = new[] {
			Intent.CategoryDefault,	
			Intent.CategoryBrowsable },
		DataScheme = "https",
		DataHost = "*.loginhost.example",
		DataPath = "/logincode")]
	public class LoginActivity : global::Android.Support.V4.App.FragmentActivity
	{
		Intent mNewIntent;

		public LoginActivity ()
		{
		}

		public NavigationManager NavMgr { get; private set; }

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			// An already signed-in user goes straight to the main screen, and NavMgr stays null.
			if (AppServices.AuthService.User != null) 
			{
				StartActivity (typeof(MainActivity));
				Finish ();
				return;
			}

			RequestWindowFeature (WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.login_master);
			NavMgr = new NavigationManager (BaseContext, SupportFragmentManager, this);
			mNewIntent = Intent;
			Window.SetBackgroundDrawableResource (Resource.Drawable.login_bg);

		}

		protected override void OnNewIntent (Intent intent)
		{
			// With SingleTask launch mode, a login link opened while this activity exists arrives
			// here. It is stored and acted on in OnPostResume, where fragment transactions can be
			// committed.
			mNewIntent = intent;
		}

		protected override void OnPostResume ()
		{
			base.OnPostResume ();

			if (mNewIntent != null) 
			{
				Intent = mNewIntent;
				// Clearing the intent means later resumes do not navigate again. The link's "code"
				// query value, or null, is passed to the PIN screen.
				mNewIntent = null;
				string confirmCode = Intent.Data != null ? Intent.Data.GetQueryParameter("code"): null;
				if (ClSettings.Instance.LoginCodeReceiptToken != null) 
				{
					NavMgr.GoToPinFragment (confirmCode, false);
				} 
				else 
				{
					NavMgr.GoToGoogleFragment (false);
				}
			}
		}

		public override void OnBackPressed ()
		{
			// Back returns false on the first step, which closes the activity.
			if (!NavMgr.Back ()) {
				Finish();
			}
		}

		public class NavigationManager
		{
			global::Android.Support.V4.App.FragmentManager mFragmentManager;
			/// <summary>
			/// One cached fragment per FragmentId, indexed by its value, so going back reuses the
			/// fragment shown earlier.
			/// </summary>
			global::Android.Support.V4.App.Fragment[] mFragments;
			/// <summary>
			/// -1 until the first GoTo; otherwise the FragmentId value of the shown step.
			/// </summary>
			int mCurrentId;
			AccountManager mAccountManager;
			Account[] mAccounts;
			LoginActivity mParentActivity;

			public enum FragmentId
			{
				Google,
				Email,
				Pin
			};

			public NavigationManager(Context context, global::Android.Support.V4.App.FragmentManager fragmentManager, LoginActivity parentActivity)
			{
				mFragmentManager = fragmentManager;
				mFragments = new global::Android.Support.V4.App.Fragment[Enum.GetValues (typeof(FragmentId)).Length];
				mCurrentId = -1;
				mAccountManager = AccountManager.Get (context);
				mParentActivity = parentActivity;
			}

			public bool Back()
			{
				if (mCurrentId <= 0)
					return false;
				// Stepping back from Pin lands on Email; from Email on Google.
				mCurrentId--;

				switch(mCurrentId)
				{
				case (int)FragmentId.Google:
					GoToGoogleFragment (true);
					break;
				case (int)FragmentId.Email:
					GoToEmailFragment (true);
					break;
				default:
					return false;
				}

				return true;
			}

			void GoTo(FragmentId id, global::Android.Support.V4.App.Fragment fragment)
			{
				mCurrentId = (int)id;
				mFragments [mCurrentId] = fragment;
				var fragmentTransaction = mFragmentManager.BeginTransaction ();
				fragmentTransaction.Replace (Resource.Id.login_container, mFragments [mCurrentId]);
				fragmentTransaction.Commit ();
			}

			public void GoToGoogleFragment (bool isBack = false)
			{
				AppServices.TrackingService.Event ("signup_value", null);

				if (!isBack || mAccounts == null) 
				{
					var accounts = mAccountManager.GetAccountsByType ("com.google");

					mAccounts = accounts.Where (a => String.Compare (new MailAddress(a.Name).Host, "gmail.com", true) != 0).ToArray ();
				}

				if (mAccounts.Length > 0) 
				{
					global::Android.Support.V4.App.Fragment fragment = null;

					if (isBack) 
					{
						fragment = mFragments[(int)FragmentId.Google];
					}

					if (fragment == null)
					{
						fragment = LoginGoogleFragment.NewInstance (mAccounts);
					}
					
					GoTo (FragmentId.Google, fragment);
				} 
				else
				{
					// Example: Back from Email sets the step to Google and calls this with isBack
					// true. With no accounts, OnBackPressed runs Back again; the step is already
					// 0, so the activity finishes.
					if (isBack) 
					{
						mParentActivity.OnBackPressed ();
					}
					else
					{
						// Going forward with no eligible account skips straight to email entry.
						GoToEmailFragment (isBack);
					}
				}
			}

			public void GoToEmailFragment (bool isBack = false)
			{
				global::Android.Support.V4.App.Fragment fragment = null;

				if (isBack) 
				{
					fragment = mFragments[(int)FragmentId.Email];
				}

				if (fragment == null)
				{
					fragment = LoginEmailFragment.NewInstance (ClSettings.Instance.LoginCodeEmail);
				}

				GoTo (FragmentId.Email, fragment);
			}

			public void GoToPinFragment (string code, bool isBack = false)
			{
				global::Android.Support.V4.App.Fragment fragment = null;

				if (isBack) 
				{
					fragment = mFragments[(int)FragmentId.Pin];
				}

				if (fragment == null)
				{
					fragment = LoginPinFragment.NewInstance (ClSettings.Instance.LoginCodeEmail, code);
				}
				GoTo (FragmentId.Pin, fragment);
			}

			public void LoginSuccess(bool newUser = false)
			{
				Toast.MakeText(mParentActivity, "Loading", ToastLength.Short).Show();

				// Employees are fetched off the UI thread. The continuation runs on the
				// main-thread scheduler, so MainActivity is started from the UI thread.
				ClTask.Run (() => {
					AppServices.DirectoryService.GetEmployees();
				}).ContinueWith((t)=>
				{
					Intent intent = new Intent(mParentActivity, typeof(MainActivity));
					// newUser is passed as LoadNux for MainActivity to read.
					intent.SetObject (new MainActivity.MainActivityArgs { LoadNux = newUser });
					mParentActivity.StartActivity (intent);

					mParentActivity.Finish ();
				},
					AppServices.MainThreadScheduler);
			}
		}
	}
}
