/*
 * Turns push broadcasts into app actions: a registration intent stores a new push token and
 * reports it to the directory service, and a receive intent may post a chat or conference
 * notification. The receiver calls RunIntentInService, which takes a partial wake lock and starts
 * this service, and OnHandleIntent releases that lock once the intent is handled. Messages are
 * dropped unless addressed to the signed-in user, complete, new and of a known type. All
 * notifications share one id, so each replaces the last.
 */
using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Support.V4.App;
using IxveZa;
using Android.Net;
using Android.Preferences;

namespace Quavotix.Android
{
	[Service]
	public class GCMIntentService: IntentService
	{

		/// <summary>
		/// Guards lazy creation and release of the wake lock, which is shared between the
		/// receiver's thread and the service's worker thread.
		/// </summary>
		private static Object LOCK = new Object();
		static PowerManager.WakeLock sWakeLock;
		public static bool waiting = false;
		public static System.Threading.EventWaitHandle mWaitHandle = new System.Threading.AutoResetEvent(false);
		/// <summary>
		/// Holds only the id of the most recent shown message, so only an immediate repeat is
		/// dropped.
		/// </summary>
		static String LastPushNotifMessageId = "";
		/// <summary>
		/// One id for every notification means a new one replaces whatever this app last posted,
		/// rather than stacking.
		/// </summary>
		const int PUSH_NOTIF_ID = 2637;
		public static int PUSH_NOTIF_ICON = Resource.Drawable.ic_app_icon;

		public GCMIntentService ()
		{
		}

		/// <summary>
		/// Called from the broadcast receiver; the CPU is kept awake from here until
		/// OnHandleIntent's finally block releases the lock, so the device cannot sleep between the
		/// broadcast and the service running.
		/// </summary>
		static public void RunIntentInService(Context context, Intent intent)
		{
			lock (LOCK) {
				if (sWakeLock == null) {
					// This is called from BroadcastReceiver, there is no init.
					var pm = PowerManager.FromContext(context);
					sWakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "Quavotix");
				}
			}
			sWakeLock.Acquire();

			// Redirects the same intent, with its action and extras, to this service.
			intent.SetClass(context, typeof(GCMIntentService));
			context.StartService(intent);
		}

		protected override void OnHandleIntent (Intent intent)
		{
			try {
				Context context = this.ApplicationContext;
				string action = intent.Action;

				if (action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
				{
					HandleRegistration(context, intent);
				} 
				else if (action.Equals("com.google.android.c2dm.intent.RECEIVE"))
				{
					HandleMessage(context, intent);
				}
			} finally {
				// Runs even if handling throws, so the lock taken in RunIntentInService is not
				// left held.
				lock (LOCK) {
					//Sanity check for null as this is a public method
					if (sWakeLock != null)
					{
						if (sWakeLock.IsHeld)
							sWakeLock.Release();
					}
				}
			}
		}

		private void HandleRegistration(Context ctx, Intent intent)
		{
			string regId = intent.GetStringExtra ("registration_id");
			if (!string.IsNullOrEmpty (regId)) {
				Log.Debug ("QUAVOTIX", "GCMReceiver::handleRegistration() token received");

				ISharedPreferences preferences = PreferenceManager.GetDefaultSharedPreferences (ctx);

				string oldRegId = preferences.GetString ("gcm_token", "");

				if (!oldRegId.Equals (regId)) {
					// The second argument is still the previously stored token, because the new
					// one is written only afterwards.
					AppServices.DirectoryService.SetPushTokenAsync (regId, preferences.GetString ("gcm_token", null));
					ISharedPreferencesEditor editor = preferences.Edit ();
					editor.PutString ("gcm_token", regId);
					// Saving the token makes a later registration with the same id skip the server
					// call.
					editor.Apply ();
				}
			} else {
				Log.Error("QUAVOTIX", "GCMReceiver registration possible error:" + intent.GetStringExtra("error"));
			}
		}

		private void HandleMessage(Context context, Intent intent)
		{
			// rid is the recipient's user id. Pushes arriving with no signed-in user, no rid, or a
			// rid for someone else are ignored.
			string rid = intent.GetStringExtra ("rid");
			ClEmployee currentUser = AppServices.DirectoryService.GetSelf ();
			if (currentUser == null)
				return;
			
			int currentId = currentUser.Id;
			if (string.IsNullOrEmpty(rid))
				return;

			if (Int32.Parse(rid) != currentId)
				return;

			// A notification needs text (t), author name (an), conversation id (cid) and message
			// type (f); a push missing any of these is dropped silently.
			if (intent.GetStringExtra("t") != null && intent.GetStringExtra ("an") != null && intent.GetStringExtra ("cid") != null && intent.GetStringExtra ("f") != null) {
				var pushNotifId = intent.GetStringExtra ("id");
				// Example: ids A, A, B, A show A, then B, then A again; only the second A is
				// suppressed.
				if (!string.Equals (LastPushNotifMessageId, pushNotifId))
				{
					LastPushNotifMessageId = pushNotifId;
					// Trailing dots are trimmed from the author name, so "Team..." becomes "Team".
					pushNotify (context, intent.GetStringExtra ("t"), intent.GetStringExtra ("an").TrimEnd (".".ToCharArray ()), intent.GetStringExtra ("cid"), intent.GetStringExtra ("f"));
				}
			}
		}

		/// <summary>
		/// Posts a notification that always plays the bundled sound and opens MainActivity on the
		/// given conversation when tapped.
		/// </summary>
		public static void GenerateNotification(Context ctx, string title, string content, Conversation conv)
		{
			Intent notificationIntent = new Intent(ctx, typeof(MainActivity));
			notificationIntent.SetAction(global::Android.Content.Intent.ActionMain);
			notificationIntent.AddCategory(global::Android.Content.Intent.CategoryLauncher);
			notificationIntent.SetObject (new MainActivity.MainActivityArgs (){ Conversation = conv });

			PendingIntent intent = PendingIntent.GetActivity(ctx, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
			NotificationCompat.Builder builder = new  NotificationCompat.Builder(ctx)
				.SetAutoCancel(true)
				.SetContentIntent(intent)
				.SetContentTitle(title)
				.SetSmallIcon(PUSH_NOTIF_ICON)
				.SetSound(global::Android.Net.Uri.Parse("android.resource://" +  global::Android.App.Application.Context.PackageName + "/raw/notification"))
				.SetContentText(content);
			
			NotificationManager notificationManager = (NotificationManager)ctx.GetSystemService (global::Android.Content.Context.NotificationService);
			notificationManager.Notify (PUSH_NOTIF_ID, builder.Build ());
		}

		/// <summary>
		/// Chooses the title, text, sound and tap target by message type, then posts under the
		/// shared notification id.
		/// </summary>
		private void pushNotify(Context ctx, string msg, string aurthor_name, string chat_id, string message_type)
		{
			int convMessageTypeInt = Int32.Parse (message_type);
			// Type values that the enum does not define produce no notification.
			if (!Enum.IsDefined (typeof(ConversationMessageOta_v1.Type), convMessageTypeInt))
				return;
			
			ConversationMessageOta_v1.Type convMesasgeType = (ConversationMessageOta_v1.Type)convMessageTypeInt;

			Intent notifIntent = new Intent(this, typeof(MainActivity));
			notifIntent.SetAction(global::Android.Content.Intent.ActionMain);
			notifIntent.AddCategory(global::Android.Content.Intent.CategoryLauncher);

			string title = aurthor_name;
			string summary = msg;
			var sound = global::Android.Net.Uri.Parse ("android.resource://" +  global::Android.App.Application.Context.PackageName + "/raw/notification");

			// Conference events keep the raw text and use the group name as title when the
			// conversation and group resolve. The conversation is cast to GroupConversation here.
			if (convMesasgeType == ConversationMessageOta_v1.Type.Conf_Start || convMesasgeType == ConversationMessageOta_v1.Type.Conf_End)
			{
				var conv = AppServices.InboxService.GetConversation (chat_id);
				if (conv != null) 
				{
					notifIntent.SetObject (new MainActivity.MainActivityArgs (){ Conversation = conv, IsConfCall = true });
					var group = AppServices.DirectoryService.GetGroup(((GroupConversation)conv).GroupId);
					if (group != null)
					{
						title = group.GetDisplayName(null);
					}
				}

				if (convMesasgeType == ConversationMessageOta_v1.Type.Conf_Start) 
				{					
					// Conference start plays no sound and moves the app into the
					// foreground run mode, so messaging connects for the incoming call.
					sound = null;
					AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
				}
			} else {
				// Example: author "Sam" and text "hi" give the title "Sam messaged you" and the
				// summary "Sam: hi".
				title = aurthor_name + " messaged you";
				summary = aurthor_name + ": " + msg;

				var conv = AppServices.InboxService.GetConversation (chat_id);
				if (conv != null)
				{
					// if user is in chat window then suppress these notifications while the app is still alive
					if (BaseActivity.CurrentActivity is ChatActivity &&
						!BaseActivity.AppWentBackground &&
						((ChatActivity)BaseActivity.CurrentActivity).mConversation.Id == conv.Id)
					{
						return;
					}

					notifIntent.SetObject (new MainActivity.MainActivityArgs (){ Conversation = conv });
					if (conv.ConversationType == ConversationType.Group) 
					{
						var group = AppServices.DirectoryService.GetGroup (((GroupConversation)conv).GroupId);
						if (group != null)
						{
							title = group.GetDisplayName (null);
						}
					}
				}
			}

			// With request code 0 and UpdateCurrent, the existing pending intent's extras are
			// replaced, so a tap opens the most recently notified conversation.
			PendingIntent intent = PendingIntent.GetActivity(ctx, 0, notifIntent, PendingIntentFlags.UpdateCurrent);
			NotificationCompat.Builder builder = new  NotificationCompat.Builder(this)
				.SetAutoCancel(true)
				.SetContentIntent(intent)
				.SetContentTitle(title)
				.SetSmallIcon(PUSH_NOTIF_ICON)
				.SetContentText(summary);
			// Sound is null only for a conference start, which leaves that notification silent.
			if (sound != null)
			{
				builder.SetSound (sound);
			}

			NotificationManager notificationManager = (NotificationManager)this.GetSystemService (global::Android.Content.Context.NotificationService);
			notificationManager.Notify (PUSH_NOTIF_ID, builder.Build ());
		}
	}
}
