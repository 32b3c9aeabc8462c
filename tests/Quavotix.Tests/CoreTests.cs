using System;
using System.Net;
using System.Net.Http;
using System.Text;
using IxveZa;
using Quavotix.Backend;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Quavotix.Tests
{
	/// <summary>
	/// The app booted in this process (one per process) against a backend of its own, for jobs
	/// that have no screen yet and for the rules under them.
	/// </summary>
	public class CoreTests
	{
		static readonly BackendServer Backend = BackendServer.Start (System.IO.Path.Combine (AppContext.BaseDirectory, "seed.json"), 0, 0);

		static CoreTests ()
		{
			Environment.SetEnvironmentVariable ("QUAVOTIX_HTTP", $"http://127.0.0.1:{Backend.HttpPort}/");
			Environment.SetEnvironmentVariable ("QUAVOTIX_MQTT", $"tcp://127.0.0.1:{Backend.MqttPort}");
			new Device.Phone ().Start (new[] { "--data", Phones.NewDataFolder (), "--activity", "LoginActivity" });
		}

		[Fact]
		public void ABuildExpiredReplyMovesTheAppToBuildExpiredForGood ()
		{
			var auth = AppServices.AuthService;
			var receipt = auth.RequestLoginCode ("frank@acme.example");
			auth.LoginWithCode ("frank@acme.example", receipt.ReceiptToken, Backend.LastLoginCode ("frank@acme.example"));
			Assert.Equal (AuthenticationServiceState.LoggedIn, auth.CurrentState);

			Backend.BuildExpired = true;
			Assert.Throws<BuildExpiredException> (() => auth.Probe ("frank@acme.example"));
			Assert.Equal (AuthenticationServiceState.BuildExpired, auth.CurrentState);

			Backend.BuildExpired = false;
			auth.Probe ("frank@acme.example");
			Assert.Equal (AuthenticationServiceState.BuildExpired, auth.CurrentState);
		}

		[Fact]
		public void BackendErrorsAreMappedAndOtherFailuresAreNetworkFailures ()
		{
			var auth = AppServices.AuthService;
			Assert.Equal (SignupExceptionReason.WhitelistMiss, Assert.Throws<SignupException> (() => auth.RequestLoginCode ("eve@unknown.example")).Reason);
			Assert.Equal (SignupExceptionReason.Blacklisted, Assert.Throws<SignupException> (() => auth.RequestLoginCode ("eve@spam.example")).Reason);
			Assert.Throws<WrongCredentialsException> (() => auth.LoginWithCode ("bob@acme.example", "no-receipt", "000000"));

			Assert.Null (BackendException.CreateException (new HttpResponseMessage (HttpStatusCode.BadGateway), "{}"));
			Assert.Throws<WebException> (() => AppServices.BackendClient.Get (null, "/no/such/path"));
		}

		[Fact]
		public void SettingsEncryptionRoundTripsAndAResetMakesOldBlobsUnreadable ()
		{
			var json = "{\"email\":\"bob@acme.example\"}";
			var blob = SettingsEncryptionHelper.AesEncrypt (Encoding.UTF8.GetBytes (json));
			Assert.DoesNotContain ("bob", blob);

			var back = SettingsEncryptionHelper.AesDecrypt (blob);
			Assert.Equal (json, Encoding.UTF8.GetString (back.Buffer, 0, back.Length));

			SettingsEncryptionHelper.AesReset ();
			Assert.Null (SettingsEncryptionHelper.AesDecrypt (blob));
		}

		[Fact]
		public void RunModesRankAndARestrictionLetsOnlyEssentialWorkRun ()
		{
			var appState = new AppStateService ();
			appState.SetRunMode (AppRunMode.Background);
			Assert.True (appState.CanRun (AppRunMode.Background));
			Assert.False (appState.CanRun (AppRunMode.Foreground));

			appState.SetRestriction (true);
			Assert.False (appState.CanInit (AppRunMode.Background));
			Assert.True (appState.CanInit (AppRunMode.Background, true));
		}
	}
}
