using System;
using System.IO;
using IxveZa;
using Quavotix.Backend;

namespace Quavotix.Tests
{
	/// <summary>
	/// The app booted in this test process as the device boots it (one per process), against a
	/// backend of its own, for jobs that have no screen yet and for the rules under them.
	/// </summary>
	public static class App
	{
		public static readonly BackendServer Backend = BackendServer.Start (Path.Combine (AppContext.BaseDirectory, "seed.json"), 0, 0);

		static App ()
		{
			Environment.SetEnvironmentVariable ("QUAVOTIX_HTTP", $"http://127.0.0.1:{Backend.HttpPort}/");
			Environment.SetEnvironmentVariable ("QUAVOTIX_MQTT", $"tcp://127.0.0.1:{Backend.MqttPort}");
			new Device.Phone ().Start (new[] { "--data", Phones.NewDataFolder (), "--activity", "LoginActivity",
				"--contact", "Sam Stone|sam@initech.example|", "--contact", "Tess||+15550300001" });
		}

		/// <summary>
		/// Waits up to ms for done; fails with what's text when it doesn't come.
		/// </summary>
		public static void Until (Func<bool> done, Func<string> what, int ms = 10000)
		{
			for (int i = 0; i < ms / 50 && !done (); i++)
				System.Threading.Thread.Sleep (50);
			Xunit.Assert.True (done (), what ());
		}

		/// <summary>
		/// Signs the app in as that address, signing out first whoever else is in.
		/// </summary>
		public static void SignIn (string email)
		{
			var auth = AppServices.AuthService;
			if (auth.CurrentState == AuthenticationServiceState.LoggedIn && auth.User.UserName == email)
				return;
			if (auth.User != null)
				AppServices.Logout ();
			var receipt = auth.RequestLoginCode (email);
			auth.LoginWithCode (email, receipt.ReceiptToken, Backend.LastLoginCode (email));
		}
	}
}
