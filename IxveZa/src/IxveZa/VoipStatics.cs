using ClWebRTC;

namespace IxveZa
{
	/// <summary>
	/// Shared by every call. All call work runs on TaskFactory, one task at a time and in the
	/// order queued, so the state machines need no locks.
	/// </summary>
	public static class VoipStatics
	{
		public static readonly LimitedConcurrencyTaskFactory TaskFactory = new LimitedConcurrencyTaskFactory(1);

		public static readonly ClPeerConnectionFactory PcFactory = new ClPeerConnectionFactory();

		public static readonly ConnectivityCheck ConnectivityCheck = new ConnectivityCheck();
	}
}
