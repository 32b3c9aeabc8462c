/*
 * Mocks the authentication service by loading user name and password pairs from an embedded CSV
 * resource and checking logins against that list in memory. Login, Logout, SetUser and the OAuth
 * calls all go through CacheUser, which updates the current user, stores an encrypted copy in
 * ClSettings and then moves the service state to LoggedIn or LoggedOut. Probe and AuthProbe return
 * fixed results.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Threading;

namespace IxveZa
{

	public class MockAuthenticationService : ClServiceBase<AuthenticationServiceState>, IAuthenticationService
	{
		IClUser mLastUser;
		/// <summary>
		/// Static, so every instance shares it: the first SignUp gets Id 10000000, the next
		/// 10000001.
		/// </summary>
		private static int currId = 10000000;

		List<MockUser> mRegisteredUsers;
		public MockAuthenticationService ()
		{
			CurrentState = AuthenticationServiceState.LoggedOut;
			var assembly = Assembly.GetExecutingAssembly ();
			using (var stream = assembly.GetManifestResourceStream ("IxveZa.Mock.mock_users.csv"))
			using (var sr = new StreamReader (stream)) {
				// Splits on both CR and LF and drops empty entries, so either line ending works;
				// the first line is the header. A line "alice|pw|x" gives UserName "alice" and
				// Password "pw", and a line with no '|' is skipped.
				mRegisteredUsers = sr.ReadToEnd ()
					.Split (Environment.NewLine.ToCharArray (), StringSplitOptions.RemoveEmptyEntries)
					.Skip (1) //Skip the header
					.Select (line => line.Split (new char[]{ '|' }))
					.Where (row => row.Length > 1)
					.Select (row => new MockUser {
						UserName = row[0],
						Password = row[1]
					})
					.ToList ();
			}
			// The first listed user counts as logged in from the start, but is not written to
			// settings, because CacheUser is not called here.
			mLastUser = mRegisteredUsers.FirstOrDefault ();
			if (mLastUser != null) {
				SetNewState (AuthenticationServiceState.LoggedIn);
			}
		}

		public void MockSetUser(IClUser user) {
			mLastUser = user;
		}

		#region Mock Properties
		public List<MockUser> MockUsers {
			get { return mRegisteredUsers; }
		}

		public IClUser User {
			get { return mLastUser; }
		}
		#endregion

		/// <summary>
		/// Uses exact, case-sensitive matching on both fields and takes the first match. With no
		/// match, null is cached, so the service logs out and the caller gets null.
		/// </summary>
		public IClUser Login (IClCredentials creds)
		{
			var ret = mRegisteredUsers
				.Where (e => e.UserName == creds.UserName && e.Password == creds.Password)
				.FirstOrDefault ();
			CacheUser(ret);
			return ret;
		}

		public void Logout() {
			CacheUser (null);
		}

		public void SetUser(BackendResponse<BackendLoginResult> response) {
			CacheUser (response.Data.User);
		}

		/// <summary>
		/// The new user has no password, so Login only matches it if the credentials' Password is
		/// null as well.
		/// </summary>
		public void SignUp (string email)
		{
			var newUser = new MockUser {
				Id = currId++,
				UserName = email
			};
			mRegisteredUsers.Add (newUser);
		}

		public IClUser CreatePassword (string hash, string password)
		{
			throw new NotImplementedException ();
		}

		public BackendProbeResult Probe (string email)
		{
			return new BackendProbeResult () {
				EmailAuthority = "unkown",
				UserAuthorities = new[]{ "companyinc.example" },
				UserExists = true
			};
		}

		public BackendAuthProbeResult AuthProbe (string email)
		{
			return new BackendAuthProbeResult () {
				Options = new BackendAuthProbeOption[] {
					new BackendAuthProbeOption() { Name = "quavotix", Url = "http://example.com"}
				}
			};
		}

		/// <summary>
		/// Changes only the state. The current user and the cached copy stay as they are.
		/// </summary>
		public void UserSessionExpired (IClUser user)
		{
			SetNewState (AuthenticationServiceState.SessionExpired);
		}

		public void BuildExpired(IClUser user) {
			SetNewState (AuthenticationServiceState.BuildExpired);
		}

		#region Cached User Stuff
		IClUser GetCachedUser ()
		{
			var userJsonData = ClSettings.Instance.EncryptedUser;
			var res = SettingsEncryptionHelper.AesDecrypt (userJsonData);
			if (res == null) {
				return null;
			}
			// Reads just res.Length bytes, because the decrypted buffer can be longer than the
			// data.
			var userJson = Encoding.UTF8.GetString (res.Buffer, 0, res.Length);
			return Serializer.DeserializeObject<ClUser> (userJson);
		}

		void SetCachedUser (ClUser user)
		{

			var userJson = Serializer.SerializeObject (user);
			var userBuf = Encoding.UTF8.GetBytes (userJson);
			var encVal = SettingsEncryptionHelper.AesEncrypt (userBuf);
			// If encryption fails, the value already stored in settings is kept.
			if (encVal == null) {
				return;
			}
			ClSettings.Instance.EncryptedUser = encVal;
		}

		/// <summary>
		/// The user field is set and persisted before the state changes, so state-change handlers
		/// already see the new User.
		/// </summary>
		void CacheUser (IClUser user)
		{
			mLastUser = user;
			// Only UserName and PersistentSessionToken are stored in the cached copy.
			SetCachedUser (user == null ? null : new ClUser () {
				UserName = user.UserName,
				PersistentSessionToken = user.PersistentSessionToken
			});
			if (user == null) {
				SetNewState (AuthenticationServiceState.LoggedOut);
			} else {
				SetNewState (AuthenticationServiceState.LoggedIn);
			}
		}
		#endregion

		public ClEmployee OAuthSignup (IOAuthRequest request)
		{
			// Blocks the calling thread for one second, then logs in the first registered user, or
			// logs out if the list is empty.
			Thread.Sleep (1000);
			CacheUser (mRegisteredUsers.FirstOrDefault());
			return new ClEmployee ();
		}

		public ClEmployee OAuthLogin (IOAuthRequest request)
		{
			Thread.Sleep (1000);
			CacheUser (mRegisteredUsers.FirstOrDefault());
			return new ClEmployee ();
		}

		public List<ClEmployee> OAuthGetContacts (IOAuthRequest request)
		{
			throw new NotImplementedException ();
		}

		public void ForgotPassword(string email)
		{
			throw new NotImplementedException ();
		}

        /// <summary>
        /// Forwards the interface's event to this class's StateChange, so subscribers through
        /// either one get the same handlers.
        /// </summary>
        event EventHandler<ClServiceStateChangeEventArgs<AuthenticationServiceState>> IServiceBase<AuthenticationServiceState>.StateChange
        {
            add { this.StateChange += value; }
            remove { this.StateChange -= value; }
        }


        public LoginCodeReceiptToken RequestLoginCode(string email)
        {
            throw new NotImplementedException();
        }

        public ClEmployee LoginWithCode(string email, string receiptToken, string loginCode)
        {
            throw new NotImplementedException();
        }
    }
} 
