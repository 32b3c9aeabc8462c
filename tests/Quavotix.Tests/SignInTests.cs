using System.IO;
using Xunit;

namespace Quavotix.Tests
{
	public class SignInTests
	{
		static string Backend (string email) => Phones.Backend.LastLoginCode (email);

		[Fact]
		public void TheLauncherSendsASignedOutUserToTheSignInScreen ()
		{
			var output = Phones.Run (Phones.NewDataFolder (), "");

			Assert.StartsWith ("== LoginActivity", output);
			Assert.Contains ("emailEditText EditText", output);
		}

		[Fact]
		public void EmailSignInRefusesAWrongCodeTakesTheRightOneAndIsKeptEncrypted ()
		{
			var data = Phones.NewDataFolder ();
			var request = Phones.Run (data, "",
				"type emailEditText carol@acme", "type emailEditText carol@acme.example", "tap okButton", "wait 1000", "screen");
			Assert.Contains ("emailEditText EditText \"carol@acme\"\nokButton Button \"OK\" [disabled]", request);
			Assert.Contains ("pinEditText", Phones.LastScreen (request));

			var code = Backend ("carol@acme.example");
			var login = Phones.Run (data, "",
				"type pinEditText 000000", "tap okButton", "wait 1000", "screen", "dialog positive",
				"type pinEditText " + code, "tap okButton", "wait 1500", "screen");
			Assert.Contains ("dialog: \"Invalid code\"", login);
			Assert.StartsWith ("== MainActivity", Phones.LastScreen (login));

			var settings = File.ReadAllText (Path.Combine (data, "shared_prefs", "quavotix_data.xml"));
			Assert.Contains ("encryptedUser", settings);
			Assert.DoesNotContain ("sessionToken", settings);

			Assert.StartsWith ("== MainActivity", Phones.LastScreen (Phones.Run (data, "")));
		}

		[Fact]
		public void TheEmailedLinkFillsTheCodeAndSignsIn ()
		{
			var data = Phones.NewDataFolder ();
			Phones.Run (data, "", "type emailEditText dave@acme.example", "tap okButton", "wait 1000");

			var output = Phones.Run (data, "",
				"open https://app.loginhost.example/logincode?code=" + Backend ("dave@acme.example"), "wait 2500", "screen");

			Assert.Contains ("pinEditText", output);
			Assert.StartsWith ("== MainActivity", Phones.LastScreen (output));
		}

		[Fact]
		public void GoogleAccountSignInTakesACompanyAccountAndRefusesAnUnknownDomain ()
		{
			var company = Phones.Run (Phones.NewDataFolder (), "--account erin@acme.example",
				"tap googleAccountsList 0", "wait 1500", "screen");
			Assert.Contains ("erin@acme.example", company);
			Assert.StartsWith ("== MainActivity", Phones.LastScreen (company));

			var unknown = Phones.Run (Phones.NewDataFolder (), "--account eve@unknown.example",
				"tap googleAccountsList 0", "wait 1500", "screen");
			Assert.Contains ("dialog: \"Not available for this address\"", Phones.LastScreen (unknown));
		}
	}
}
