/*
 * Defines the JSON shapes of backend replies and a service that logs a user in against that
 * backend and keeps the session across restarts. Each call posts or gets through IBackendClient
 * and reads a BackendResponse<T> whose Data holds the typed result. Every login-style reply goes
 * through CacheUser. It copies the session token onto the user, stores the user as AES-encrypted
 * JSON in ClSettings, stores the employee, and switches the state to LoggedIn. The constructor
 * reads that encrypted copy back to resume the session. Logout calls AesReset, clears the settings
 * and returns to LoggedOut.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace IxveZa
{
	/// <summary>
	/// Envelope shared by every reply: "type" and "message" come from the JSON body, and the
	/// generic subclass adds the typed payload.
	/// </summary>
	public class BackendResponse
	{
		public BackendResponse()
		{
		}
		
		[Newtonsoft.Json.JsonProperty(PropertyName = "type")]
		public string Type
		{
			get;
			set;
		}
		
		[Newtonsoft.Json.JsonProperty(PropertyName = "message")]
		public string Message
		{
			get;
			set;
		}
		
		/// <summary>
		/// JsonIgnore makes Newtonsoft skip this property in both directions, so it only holds a
		/// value if code sets it after deserialization; CacheUser copies it onto the cached user.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public string PersistentSessionToken
		{
			get;
			set;
		}
	}

	public class BackendResponse<T> : BackendResponse
	{
		/// <summary>
		/// A public field rather than a property; Newtonsoft maps public fields as well, so "data"
		/// still fills it.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName="data")]
		public T Data;

		public BackendResponse()
		{
		}
	}

	/// <summary>
	/// Payload of the login, create_password, oauth_signup, oauth_login and logincode/login
	/// replies, all of which CacheUser consumes.
	/// </summary>
	public class BackendLoginResult
	{
		public BackendLoginResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="user")]
		public ClUser User
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="employee")]
		public ClEmployee Employee
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="new")]
		public bool NewUser
		{
			get;
			set;
		}
	}

	public class BackendDirectoryResult
	{
		public BackendDirectoryResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "company")]
		public ClCompany Company
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="companies")]
		public List<ClCompany> Companies
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="employees")]
		public List<ClEmployee> Employees
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="groups")]
		public List<ClGroup> Groups
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="members")]
		public List<ClGroupMember> GroupMembers
		{
			get;
			set;
		}
	}

	public class BackendUpdateEmployeesResult
	{
		public BackendUpdateEmployeesResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "employees")]
		public List<ClEmployee> Employees
		{
			get;
			set;
		}
	}

	public class BackendCreateQuavotixNumberResult
	{
		public BackendCreateQuavotixNumberResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "employee")]
		public ClEmployee Employee
		{
			get;
			set;
		}
	}

	public class BackendGetUserDataResult
	{
		public BackendGetUserDataResult()
		{
		}

		/// <summary>
		/// Kept as a raw JObject, so this class gives the call usage no fixed shape.
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName = "call_usage")]
		public Newtonsoft.Json.Linq.JObject CallUsage
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "pstn_quota")]
		public int PstnQuota
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "message_usage")]
		public int MessageUsage
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "group_message_usage")]
		public int GroupMessageUsage
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "private_message_usage")]
		public int PrivateMessageUsage
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "sms_usage")]
		public int SmsUsage
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "sms_quota")]
		public int SmsQuota
		{
			get;
			set;
		}
	}

	public class BackendScheduleConferenceResult
	{
		public BackendScheduleConferenceResult()
		{
		}
	}

	public class BackendProbeResult
	{
		public BackendProbeResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "user_exists")]
		public bool UserExists
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "email_authority")]
		public string EmailAuthority
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "user_authorities")]
		public String[] UserAuthorities
		{
			get;
			set;
		}
	}

	public class BackendAuthProbeResult
	{
		public BackendAuthProbeResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "auth_options")]
		public BackendAuthProbeOption[] Options
		{
			get;
			set;
		}
	}

	public class BackendAuthProbeOption
	{
		public BackendAuthProbeOption()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "name")]
		public string Name
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "url")]
		public string Url
		{
			get;
			set;
		}
	}

	public class BackendOAuthGetContactsResult
	{
		public BackendOAuthGetContactsResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "contacts")]
		public List<ClEmployee> Contacts
		{
			get;
			set;
		}
	}

	public class BackendUploadPhotoResult
	{
		public BackendUploadPhotoResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "image_hash")]
		public string ImageHash
		{
			get;
			set;
		}
	}

	public class BackendUploadMediaResult
	{
		public BackendUploadMediaResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "image_hash")]
		public string ImageHash
		{
			get;
			set;
		}
	}

	public class BackendGroupSaveResult
	{
		public BackendGroupSaveResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "group")]
		public ClGroup Group
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "members")]
		public List<ClGroupMember> Members
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "employees")]
		public List<ClEmployee> Employees
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Inherits group, members and employees from the save result and adds the conversation created
	/// with the group.
	/// </summary>
	public class BackendGroupCreateResult : BackendGroupSaveResult
	{
		public BackendGroupCreateResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conversation")]
		public GroupConversation Conversation
		{
			get;
			set;
		}
	}

	public class BackendUpdateCompanyResult
	{
		public BackendUpdateCompanyResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "company")]
		public ClCompany Company
		{
			get;
			set;
		}
	}

	public class BackendNotificationsResult
	{
		public BackendNotificationsResult()
		{
		}

		/// <summary>
		/// Non-nullable DateTime: if the reply omits "date_seen" the value stays default(DateTime).
		/// </summary>
		[Newtonsoft.Json.JsonProperty(PropertyName="date_seen")]
		public DateTime DateSeen
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="notifications")]
		public List<Newtonsoft.Json.Linq.JObject> Notifications
		{
			get;
			set;
		}
	}

	public class BackendConversationsResult
	{
		public BackendConversationsResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conversations")]
		public List<Newtonsoft.Json.Linq.JObject> Conversations
		{
			get;
			set;
		}
	}

	public class BackendConversationMessagesResult
	{
		public BackendConversationMessagesResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="messages")]
		public List<Newtonsoft.Json.Linq.JObject> Messages
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="receipts")]
		public List<ReadReceipt> ReadReceipts
		{
			get;
			set;
		}
	}

	public class BackendNewConversationResult
	{
		public BackendNewConversationResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conversation")]
		public Newtonsoft.Json.Linq.JObject ConversationDict
		{
			get;
			set;
		}
	}

	public class BackendVoipCallLogResult
	{
		public BackendVoipCallLogResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="date_seen")]
		public DateTime DateSeen
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="records")]
		public List<VoipCallLogEntryData> Records
		{
			get;
			set;
		}
	}

	public class BackendVoipConferenceListResult
	{
		public BackendVoipConferenceListResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conferences")]
		public List<VoipConference> Conferences
		{
			get;
			set;
		}
	}

	public class BackendVoipConferenceRecordingResult
	{
		public BackendVoipConferenceRecordingResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="url")]
		public string URL
		{
			get;
			set;
		}
	}

	public class BackendVoipConferenceResult
	{
		public BackendVoipConferenceResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conference")]
		public VoipConference Conference
		{
			get;
			set;
		}
	}

	public class BackendInboxResult
	{
		public BackendInboxResult()
		{
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conversations")]
		public List<Newtonsoft.Json.Linq.JObject> Conversations
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="conferences")]
		public List<VoipConference> Conferences
		{
			get;
			set;
		}

		[Newtonsoft.Json.JsonProperty(PropertyName="records")]
		public List<VoipCallLogEntryData> Records
		{
			get;
			set;
		}
	}

	public class ClAuthenticationService : ClServiceBase<AuthenticationServiceState>,  IAuthenticationService
	{
		IBackendClient backendClient;
		
		/// <summary>
		/// If anything throws, the error is logged and not rethrown, so construction itself never
		/// fails here; the state then stays LoggedOut.
		/// </summary>
		public ClAuthenticationService(IBackendClient backendClient)
		{
			try
			{
				// Set before the cache lookup so that a missing or unreadable cache leaves the
				// service LoggedOut.
				CurrentState = AuthenticationServiceState.LoggedOut;
				this.backendClient = backendClient;
				
				
				User = GetCachedUser();
				
				if (User != null)
				{
					this.SetNewState(AuthenticationServiceState.LoggedIn);
				}
			}
			catch (Exception ex)
			{
				Logger.Default.Error(LogCategory.Auth, "Auth ctor failed: {0}", ex.Message);
			}
		}
		
		/// <summary>
		/// Returns null in three cases: nothing stored, decryption giving null, or any exception,
		/// which is logged. Callers see all three the same way.
		/// </summary>
		private IClUser GetCachedUser()
		{
			IClUser user;
			
			try
			{
				var encryptedUser = ClSettings.Instance.EncryptedUser;
				
				if (encryptedUser == null)
					return null;
				
				var result = SettingsEncryptionHelper.AesDecrypt(encryptedUser);
				
				if (result == null)
					return null;
				
				// Only the first Length bytes of Buffer are decoded, so any extra bytes past
				// Length never reach the JSON parser.
				var json = Encoding.UTF8.GetString(result.Buffer, 0, result.Length);
				user = Serializer.DeserializeObject<ClUser>(json);
				return user;
			}
			catch (Exception ex)
			{
				Logger.Default.Error(LogCategory.Auth, "Error getting cached user: {0}", ex.Message);
				return null;
			}
			finally
			{
			}
		}
		
		/// <summary>
		/// User is set in memory before the persist attempt. If serialization or encryption throws,
		/// the error is only logged: the session works for now, but the stored copy stays old or
		/// empty, so the next start may not restore it.
		/// </summary>
		private void SetCachedUser(ClUser user)
		{
			User = user;
			
			try
			{
				var json = Serializer.SerializeObject(user);
				var buffer = Encoding.UTF8.GetBytes(json);
				
				var encryptedBuffer = SettingsEncryptionHelper.AesEncrypt(buffer);
				ClSettings.Instance.EncryptedUser = encryptedBuffer;
			}
			catch (Exception ex)
			{
				Logger.Default.Error(LogCategory.Auth, "Error setting cached user: {0}", ex.Message);
			}
			finally
			{
			}
		}
		
		/// <summary>
		/// Requires response.Data and Data.User to be non-null, or this throws
		/// NullReferenceException. The token is copied onto the user before SetCachedUser so that
		/// it is saved inside the encrypted blob. LoggedIn is set last, after both the user and the
		/// employee are stored.
		/// </summary>
		private void CacheUser(BackendResponse<BackendLoginResult> response)
		{
			var user = response.Data.User;
			user.PersistentSessionToken = response.PersistentSessionToken;
			
			this.SetCachedUser(user);
			ClSettings.Instance.Employee = response.Data.Employee;
			
			this.SetNewState(AuthenticationServiceState.LoggedIn);
		}

		#region IAuthenticationService implementation
		
		public IClUser User
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Sent with a null user, so no session is needed; the result is returned as is and nothing
		/// is cached.
		/// </summary>
		public BackendProbeResult Probe(string email)
		{
			var resp = backendClient.Post<BackendResponse<BackendProbeResult>>((IClUser)null, "/v1/probe", (NameValueCollection)null, new BackendRequestData{
				{"email", email}
			});
			
			return resp.Data;
		}

		public BackendAuthProbeResult AuthProbe(string email)
		{
			// Same unauthenticated pattern as Probe, but it returns the list of sign-in options
			// (name and url) for the address.
			var resp = backendClient.Post<BackendResponse<BackendAuthProbeResult>>((IClUser)null, "/v1/auth_probe", (NameValueCollection)null, new BackendRequestData{
				{"email", email}
			});
			
			return resp.Data;
		}
		
		/// <summary>
		/// Returns this.User, which is the object CacheUser just stored, with the persistent token
		/// attached; a reply without Data fails inside CacheUser.
		/// </summary>
		public IClUser Login(IClCredentials creds)
		{
			var resp = backendClient.Post<BackendResponse<BackendLoginResult>>((IClUser)null, "/v1/login", (NameValueCollection)null, new BackendRequestData{
				{"email", creds.UserName},
				{"password", creds.Password}
			});
			
			this.CacheUser(resp);
			return this.User;
		}
		
		public void SignUp(string email)
		{
			// The reply has no payload; nothing is cached and the state does not change.
			backendClient.Post<BackendResponse>((IClUser)null, "/v1/signup", (NameValueCollection)null, new BackendRequestData{
				{"email", email}
			});
		}
		
		/// <summary>
		/// Same caching path as Login, but authenticated by hash and new password instead of email
		/// and password.
		/// </summary>
		public IClUser CreatePassword(string hash, string password)
		{
			var resp = backendClient.Post<BackendResponse<BackendLoginResult>>((IClUser)null, "/v1/create_password", (NameValueCollection)null, new BackendRequestData{
				{"hash", hash},
				{"password", password}
			});
			
			this.CacheUser(resp);
			return this.User;
		}
		
		/// <summary>
		/// Encryption is reset and the settings cleared before User is dropped, so a restart after
		/// logout finds no cached user for GetCachedUser to restore.
		/// </summary>
		public void Logout()
		{
			SettingsEncryptionHelper.AesReset();
			
			ClSettings.Instance.Clear();
			
			
			this.User = null;
			
			this.SetNewState(AuthenticationServiceState.LoggedOut);
		}
		
		/// <summary>
		/// Lets a login reply obtained elsewhere take the same caching and state path as the
		/// service's own login calls.
		/// </summary>
		public void SetUser(BackendResponse<BackendLoginResult> response)
		{
			this.CacheUser(response);
		}
		
		/// <summary>
		/// Only moves LoggedIn to SessionExpired; in any other state, including SessionExpired
		/// itself, the call does nothing.
		/// </summary>
		public void UserSessionExpired(IClUser user)
		{
			if (CurrentState == AuthenticationServiceState.LoggedIn)
			{
				this.SetNewState(AuthenticationServiceState.SessionExpired);
			}
		}
		
		/// <summary>
		/// Guarded so that repeated reports do not set BuildExpired again; it is entered from every
		/// other state, including LoggedOut.
		/// </summary>
		public void BuildExpired(IClUser user)
		{
			if (CurrentState != AuthenticationServiceState.BuildExpired)
			{
				this.SetNewState(AuthenticationServiceState.BuildExpired);
			}
		}
		
		/// <summary>
		/// NewUser is copied onto the employee after CacheUser has run, and both true and false are
		/// copied, so the returned employee always matches the reply's "new" flag.
		/// </summary>
		public ClEmployee OAuthSignup(IOAuthRequest request)
		{
			var resp = backendClient.Post<BackendResponse<BackendLoginResult>>((IClUser)null, "/v1/oauth_signup", (NameValueCollection)null, request);
			CacheUser(resp);
			resp.Data.Employee.NewUser = resp.Data.NewUser;
			return resp.Data.Employee;
		}

		public ClEmployee OAuthLogin(IOAuthRequest request)
		{
			var resp = backendClient.Post<BackendResponse<BackendLoginResult>>((IClUser)null, "/v1/oauth_login", (NameValueCollection)null, request);
			CacheUser(resp);
			return resp.Data.Employee;
		}

		/// <summary>
		/// Unlike the login calls, this one passes the current User, so it runs in the cached
		/// session; request.Authority becomes the "provider" query value.
		/// </summary>
		public List<ClEmployee> OAuthGetContacts(IOAuthRequest request)
		{
			var resp = backendClient.Get<BackendResponse<BackendOAuthGetContactsResult>>(User, "/v1/oauth_get_contacts", new NameValueCollection
			{
				{"provider", request.Authority}
			});
			
			return resp.Data.Contacts;
		}

		public void ForgotPassword(string email)
		{
			backendClient.Post<BackendResponse>((IClUser)null, "/v1/forgot_password", (NameValueCollection)null, new BackendRequestData
				{
				{"email", email}
			});
		}

		/// <summary>
		/// The email and receipt token are saved in settings so a later LoginWithCode can be fed
		/// them, even after a restart. Requires resp.Data to be non-null.
		/// </summary>
		public LoginCodeReceiptToken RequestLoginCode(string email)
		{
			var resp = backendClient.Post<BackendResponse<LoginCodeReceiptToken>>((IClUser)null, "/v1/logincode", (NameValueCollection)null, new BackendRequestData
				{
				{"email", email}
			});
			
			ClSettings.Instance.LoginCodeEmail = email;
			ClSettings.Instance.LoginCodeReceiptToken = resp.Data.ReceiptToken;
			
			return resp.Data;
		}

		/// <summary>
		/// NewUser is only ever raised to true here, never cleared: if the reply says false, the
		/// employee keeps whatever value it was deserialized with. This differs from OAuthSignup,
		/// which copies either value.
		/// </summary>
		public ClEmployee LoginWithCode(string email, string receiptToken, string loginCode)
		{
			var resp = backendClient.Post<BackendResponse<BackendLoginResult>>((IClUser)null, "/v1/logincode/login", (NameValueCollection)null, new BackendRequestData
				{
				{"email", email},
				{"receipt", receiptToken},
				{"code", loginCode}
			});
			
			CacheUser(resp);
			
			var result = resp.Data.Employee;
			
			if (resp.Data.NewUser)
				result.NewUser = true;
			
			return result;
		}
		
		/// <summary>
		/// The explicit interface event forwards add and remove to the StateChange event inherited
		/// from the base class, so handlers added through the interface and through the class share
		/// one list.
		/// </summary>
		event EventHandler<ClServiceStateChangeEventArgs<AuthenticationServiceState>> IServiceBase<AuthenticationServiceState>.StateChange
		{
			add
			{
				StateChange += value;
			}
			remove
			{
				StateChange -= value;
			}
		}
		
		#endregion
	}
}
