#if __ANDROID__

namespace IxveZa
{
	using Android.App;
	using Android.Content;
	
	[BroadcastReceiver(Permission = "android.permission.ACCESS_NETWORK_STATE")]
	[IntentFilter(new[] { "android.net.conn.CONNECTIVITY_CHANGE" }, Categories = new[] { "@PACKAGE_NAME@" } )]
	public class NetworkServiceBroadcastReceiver : BroadcastReceiver
	{
		public NetworkServiceBroadcastReceiver()
		{
		}
		
		public override void OnReceive (Context context, Intent intent)
		{
			PlatformStuff.Network.HandleConnectivityChange();
		}
	}
}

#endif
