using Android.App;
using Android.Content;
using Android.OS;

namespace Quavotix.Android
{
	/// <summary>
	/// Started once with the process and kept running, so the app stays alive to take calls.
	/// </summary>
	[Service]
	public class QuavotixVOIPService : Service
	{
		public override IBinder OnBind (Intent intent)
		{
			return null;
		}

		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			// Directory changes come in on the broker's sync topic from now on.
			_ = IxveZa.AppServices.SyncService;
			return StartCommandResult.Sticky;
		}
	}
}
