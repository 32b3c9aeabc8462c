using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Quavotix.Tests
{
	public class SignInTests
	{
		/// <summary>
		/// The code the backend last issued for the address.
		/// </summary>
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
			// The incomplete address must leave OK disabled before the full one is typed.
			var request = Phones.Run (data, "",
				"type emailEditText ivy@acme", "type emailEditText ivy@acme.example", "tap okButton", "wait 1000", "screen");
			Assert.Contains ("emailEditText EditText \"ivy@acme\"\nokButton Button \"OK\" [disabled]", request);
			Assert.Contains ("pinEditText", Phones.LastScreen (request));

			var code = Backend ("ivy@acme.example");
			// The same data folder, so the app resumes at the code screen.
			var login = Phones.Run (data, "",
				"type pinEditText 0000ab", "type pinEditText 000000", "tap okButton", "wait 1000", "screen", "dialog positive",
				"type pinEditText " + code, "tap okButton", "wait 1500", "screen");
			// A code with letters leaves OK disabled; a wrong six-digit code opens the Invalid
			// code dialog, which is dismissed.
			Assert.Contains ("pinEditText EditText \"0000ab\"\nokButton Button \"OK\" [disabled]", login);
			Assert.Contains ("dialog: \"Invalid code\"", login);
			Assert.StartsWith ("== NuxActivity", Phones.LastScreen (login));

			// The signed-in user is kept only in encrypted form, with no session token stored in
			// plain.
			var settings = File.ReadAllText (Path.Combine (data, "shared_prefs", "quavotix_data.xml"));
			Assert.Contains ("encryptedUser", settings);
			Assert.DoesNotContain ("sessionToken", settings);

			// Relaunching with the same data goes straight to the main screen.
			Assert.StartsWith ("== MainActivity", Phones.LastScreen (Phones.Run (data, "")));
		}

		[Fact]
		public void TheEmailedLinkFillsTheCodeAndSignsIn ()
		{
			var data = Phones.NewDataFolder ();
			Phones.Run (data, "", "type emailEditText jill@acme.example", "tap okButton", "wait 1000");

			var output = Phones.Run (data, "",
				"open https://app.loginhost.example/logincode?code=" + Backend ("jill@acme.example"), "wait 2500", "screen",
				"tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button");

			Assert.Contains ("pinEditText", output);
			Assert.Contains ("== NuxActivity", output);
			Assert.StartsWith ("== MainActivity", Phones.LastScreen (output));
			// Skipping the invite step sends no invites.
			Assert.DoesNotContain (Phones.Backend.Store.Invites, i => i.From == Phones.Backend.Store.Employees.Single (e => e.Email == "jill@acme.example").Id);
		}

		[Fact]
		public void GoogleAccountSignInTakesACompanyAccountAndRefusesAnUnknownDomain ()
		{
			var company = Phones.Run (Phones.NewDataFolder (), "--account erin@acme.example",
				"tap googleAccountsList 0", "wait 1500", "screen");
			Assert.Contains ("erin@acme.example", company);
			Assert.StartsWith ("== NuxActivity", Phones.LastScreen (company));

			var unknown = Phones.Run (Phones.NewDataFolder (), "--account eve@unknown.example",
				"tap googleAccountsList 0", "wait 1500", "screen");
			Assert.Contains ("dialog: \"Not available for this address\"", Phones.LastScreen (unknown));
		}

		[Fact]
		public void AnExpiredBuildKeepsItsScreenWhenALinkRelaunchesTheApp ()
		{
			var data = Phones.NewDataFolder ();
			Phones.Run (data, "", "type emailEditText lou@acme.example", "tap okButton", "wait 1000");
			Phones.Run (data, "", "type pinEditText " + Backend ("lou@acme.example"), "tap okButton", "wait 2000");
			// The backend is shared, so the flag is reset in finally.
			Phones.Backend.BuildExpired = true;
			try {
				var output = Phones.Run (data, "", "wait 1000", "open https://app.loginhost.example/logincode?code=000000", "wait 1000");
				Assert.StartsWith ("== BuildExpiredActivity", Phones.LastScreen (output));
			} finally {
				Phones.Backend.BuildExpired = false;
			}
		}

		[Fact]
		public void AFirstSignInOpensTheOnboardingWhichInvitesTheTypedAndTheStillPickedCoworkers ()
		{
			var data = Phones.NewDataFolder ();
			Phones.Run (data, "", "type emailEditText kim@acme.example", "tap okButton", "wait 1000");
			var output = Phones.Run (data, "", "type pinEditText " + Backend ("kim@acme.example"), "tap okButton", "wait 2000",
				"tap Nux_Welcome_Button", "tap Nux_Invite_Add_Email_Button", "type Nux_Invite_Manual_Input_Edit_Text lee",
				"tap Nux_Invite_Add_Email_Button", "tap Nux_Invite_List 1", "tap Nux_Invite_Send_Button", "wait 1000");
			// Only the output before the last screen with the skip button, which is the
			// onboarding.
			var nux = output.Substring (0, output.LastIndexOf ("Nux_Invite_Skip_Button"));
			Assert.Contains ("0: lee@acme.example", nux);
			// Row 1 is the one tapped in the list, and its address must not be invited.
			var untapped = Regex.Matches (nux, "  1: (\\S+)").Last ().Groups [1].Value;
			// The last Send count must equal the invites the backend stored.
			var count = int.Parse (Regex.Matches (nux, "Send\\((\\d+)\\)").Last ().Groups [1].Value);
			Assert.StartsWith ("== MainActivity", Phones.LastScreen (output));
			var kim = Phones.Backend.Store.Employees.Single (e => e.Email == "kim@acme.example").Id;
			var invited = Phones.Backend.Store.Invites.Where (i => i.From == kim).Select (i => i.To).ToList ();
			Assert.Equal (count, invited.Count);
			Assert.Contains ("lee@acme.example", invited);
			Assert.DoesNotContain (untapped, invited);
		}
	}
}
