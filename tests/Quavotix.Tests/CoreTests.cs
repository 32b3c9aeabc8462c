using System;
using System.Net;
using System.Text;
using IxveZa;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Quavotix.Tests
{
	public class CoreTests
	{
		[Fact]
		public void ABuildExpiredReplyMovesTheAppToBuildExpiredForGood ()
		{
			App.SignIn ("frank@acme.example");
			var auth = AppServices.AuthService;
			Assert.Equal (AuthenticationServiceState.LoggedIn, auth.CurrentState);

			App.Backend.BuildExpired = true;
			try {
				Assert.Throws<BuildExpiredException> (() => auth.Probe ("frank@acme.example"));
				Assert.Equal (AuthenticationServiceState.BuildExpired, auth.CurrentState);
			} finally {
				App.Backend.BuildExpired = false;
			}
			// The backend no longer reports expiry here, so a state still at BuildExpired shows
			// the app never leaves it.
			auth.Probe ("frank@acme.example");
			Assert.Equal (AuthenticationServiceState.BuildExpired, auth.CurrentState);
		}

		[Fact]
		public void BackendErrorsAreMappedAndOtherFailuresAreNetworkFailures ()
		{
			App.SignIn ("frank@acme.example");
			var auth = AppServices.AuthService;
			Assert.Equal (SignupExceptionReason.WhitelistMiss, Assert.Throws<SignupException> (() => auth.RequestLoginCode ("eve@unknown.example")).Reason);
			Assert.Equal (SignupExceptionReason.Blacklisted, Assert.Throws<SignupException> (() => auth.RequestLoginCode ("eve@spam.example")).Reason);
			Assert.Throws<WrongCredentialsException> (() => auth.LoginWithCode ("bob@acme.example", "no-receipt", "000000"));

			Assert.Throws<WebException> (() => AppServices.BackendClient.Get (null, "/no/such/path"));
		}

		[Fact]
		public void SettingsEncryptionRoundTripsAndAResetMakesOldBlobsUnreadable ()
		{
			App.SignIn ("frank@acme.example");
			var json = "{\"email\":\"bob@acme.example\"}";
			var blob = SettingsEncryptionHelper.AesEncrypt (Encoding.UTF8.GetBytes (json));
			Assert.DoesNotContain ("bob", blob);

			var back = SettingsEncryptionHelper.AesDecrypt (blob);
			Assert.Equal (json, Encoding.UTF8.GetString (back.Buffer, 0, back.Length));

			SettingsEncryptionHelper.AesReset ();
			// Under the new key the old blob fails its padding check, or (rarely) passes it as noise.
			var old = SettingsEncryptionHelper.AesDecrypt (blob);
			Assert.True (old == null || Encoding.UTF8.GetString (old.Buffer, 0, old.Length) != json);
		}

		[Fact]
		public void CallStatsMadeBeforeIdentifyCarryTheDefaultsWithNoEmployee ()
		{
			App.SignIn ("frank@acme.example");
			// Only OfferId is passed in. The device id and a null employee id are filled in as
			// defaults.
			var stats = new ClTrack ().AddDefaultProperties (new Segment.Model.Properties { { "OfferId", "1" } });
			Assert.Equal (("1", Platform.DeviceId, null), (stats ["OfferId"], stats ["_deviceId"], stats ["_employeeId"]));
		}

		[Fact]
		public void RunModesRankAndARestrictionLetsOnlyEssentialWorkRun ()
		{
			var appState = new AppStateService ();
			appState.SetRunMode (AppRunMode.Background);
			Assert.True (appState.CanRun (AppRunMode.Background));
			// Foreground ranks above Background, so a phone in the background may not run
			// foreground work.
			Assert.False (appState.CanRun (AppRunMode.Foreground));

			appState.SetRestriction (true);
			// Under a restriction, init runs only when the second argument marks the work as
			// essential.
			Assert.False (appState.CanInit (AppRunMode.Background));
			Assert.True (appState.CanInit (AppRunMode.Background, true));
		}
	}
}
