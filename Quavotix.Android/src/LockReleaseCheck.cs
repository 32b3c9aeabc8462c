using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using IxveZa;

namespace Quavotix.Android
{
    /// <summary>
    /// Receives the scheduled wake-lock check broadcast.
    /// </summary>
    [BroadcastReceiver]
    public class LockReleaseCheck : BroadcastReceiver
    {
        public override void OnReceive (Context context, Intent intent)
        {
            Log.Debug("QUAVOTIX", "LockReleaseCheck::onReceive()");
            var voip = IxveZa.AppServices.VoipService.GetCurrent();
            // While a call is live, it schedules another shutdown check; otherwise it releases the
            // call wake lock.
            if (voip != null && voip.CurrentState.IsActive ()) {
                    QuavotixApplication.getInstance().scheduleShutdownSanityCheck();
            } else {
                QuavotixApplication.releaseCallWakeLock();
            }
        }

    }
}
