using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using IxveZa;

namespace Quavotix.Android
{
	/// <summary>
	/// Started once with the process and kept running, so the app stays alive to take calls.
	/// </summary>
	[Service]
	public class QuavotixVOIPService : Service
	{
		IVoipService mVoipService;
		VoipConferenceService mConferenceService;

		public override IBinder OnBind (Intent intent)
		{
			return null;
		}

		public override void OnCreate ()
		{
			base.OnCreate ();
			ListenForCalls ();
			// Signing out builds a new call service; the next sign-in listens to that one.
			AppServices.AuthService.StateChange += (sender, e) => ListenForCalls ();
		}

		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			// Directory changes come in on the broker's sync topic from now on.
			_ = AppServices.SyncService;
			return StartCommandResult.Sticky;
		}

		void ListenForCalls ()
		{
			var voipService = AppServices.VoipService;
			if (voipService != mVoipService) {
				mVoipService = voipService;
				voipService.CallReceived += HandleCallReceived;
			}
			var conferenceService = AppServices.VoipConferenceService;
			if (conferenceService != mConferenceService) {
				mConferenceService = conferenceService;
				conferenceService.RingingUpdate += HandleConferenceRinging;
			}
		}

		/// <summary>
		/// A room's conference that rings here opens its call screen through the main screen; a
		/// room joined by the invitation is opened once the directory has it.
		/// </summary>
		void HandleConferenceRinging (object sender, VoipConferenceChangeEventArgs e)
		{
			var ringing = (VoipConferenceRingingEvent)e.ConferenceEvent;
			if (!ringing.Ringing) {
				return;
			}
			var directory = AppServices.DirectoryService;
			var known = directory.GetGroup (ringing.Conference.GroupId) != null ? Task.CompletedTask : directory.RefreshDataAsync ();
			known.ContinueWith (t => OnMainThread (() => {
				var intent = new Intent (this, typeof (MainActivity));
				intent.SetObject (new MainActivity.MainActivityArgs { Conference = ringing.Conference, ConfCallRinging = true });
				intent.SetFlags (ActivityFlags.NewTask);
				StartActivity (intent);
			}));
		}

		/// <summary>
		/// An incoming call rings on the call screen, over the screen last shown (or on its own
		/// when there is none).
		/// </summary>
		void HandleCallReceived (object sender, VoipCallReceivedEventArgs e)
		{
			QuavotixApplication.acquireCallWakeLock ();
			OnMainThread (() => {
				var intent = new Intent (this, typeof (VoipActivity));
				intent.SetObject (new VoipActivity.VoipActivityArgs { VoipCall = e.Call, NewCall = true });
				var current = BaseActivity.CurrentActivity;
				if (current == null) {
					intent.SetFlags (ActivityFlags.NewTask);
					StartActivity (intent);
				} else {
					current.StartActivityForResult (intent, BaseActivity.AppWentBackground
						? BaseActivity.REQUEST_INCOMING_VOIP_ACTIVITY_FROM_BACKGROUND : BaseActivity.REQUEST_INCOMING_VOIP_ACTIVITY);
				}
			});
		}

		// Screens are started on the main thread; the services call from theirs.
		static void OnMainThread (System.Action action)
		{
			Task.Factory.StartNew (action, CancellationToken.None, TaskCreationOptions.None, AppServices.MainThreadScheduler);
		}
	}
}
