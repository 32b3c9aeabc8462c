using IxveZa;

namespace Quavotix.Peer
{
	public static partial class Commands
	{
		public static string requestcode (string email)
		{
			AppServices.AuthService.RequestLoginCode (email);
			return "sent";
		}

		/// <summary>
		/// "EMAIL CODE"
		/// </summary>
		public static string login (string args)
		{
			// With fewer than two words a[1] is out of range and this throws. Any words past the
			// second are ignored.
			var a = args.Split (' ');
			AppServices.AuthService.LoginWithCode (a [0], ClSettings.Instance.LoginCodeReceiptToken, a [1]);
			return AppServices.AuthService.CurrentState.ToString ();
		}
	}
}
