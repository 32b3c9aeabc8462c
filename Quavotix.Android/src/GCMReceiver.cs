/*
 * Receives push broadcasts that carry the sender permission and hands each one to
 * GCMIntentService.RunIntentInService, which holds a wake lock while the service processes the
 * intent.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;


namespace Quavotix.Android
{
	[BroadcastReceiver(Permission = "com.google.android.c2dm.permission.SEND")]
	[IntentFilter(new string[] { "com.google.android.c2dm.intent.RECEIVE" }, Categories = new string[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new string[] { "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new string[] { "@PACKAGE_NAME@" })]
	[IntentFilter(new string[] { "com.google.android.gcm.intent.RETRY" }, Categories = new string[] { "@PACKAGE_NAME@" })]
	public class GCMReceiver : BroadcastReceiver
	{
		public GCMReceiver ()
		{
		}

		public override void OnReceive (Context context, Intent intent)
		{
			Log.Debug ("QUAVOTIX", "GCMReceiver::OnReceive");
			// Explicitly specify that GcmIntentService will handle the intent.
			GCMIntentService.RunIntentInService (context, intent);
			// Reports success to the broadcast sender once the service has been started; the
			// message itself is processed afterwards on the service's own thread.
			this.SetResult (Result.Ok, null, null);
		}
	}
}
