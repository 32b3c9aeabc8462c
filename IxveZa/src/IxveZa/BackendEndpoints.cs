/*
 * Holds the backend API's relative request paths as string constants, grouped into regions by
 * feature. Most paths start with a version segment, v1 or v2, followed by the resource. Being
 * const, each value is copied into calling code when that code is compiled, so changing a path
 * needs a rebuild of every assembly that reads it.
 */
namespace IxveZa
{
	public class BackendEndpoints
	{
        #region Authentication

        public const string Auth_V1_Probe = "/v1/probe";
		public const string Auth_V1_AuthProbe = "/v1/auth_probe";
		public const string Auth_V1_Login = "/v1/login";
		public const string Auth_V1_Signup = "/v1/signup";
		/// <summary>
		/// The OAuth variants follow the signup and login paths above, with an oauth_ prefix on the
		/// last segment.
		/// </summary>
		public const string Auth_V1_Oauth_Signup = "/v1/oauth_signup";
		public const string Auth_V1_Oauth_Login = "/v1/oauth_login";
		public const string Auth_V1_Oauth_Get_Contacts = "/v1/oauth_get_contacts";
		public const string Auth_V1_Forgot_Password = "/v1/forgot_password";
		public const string Auth_V1_Create_Password = "/v1/create_password";
		/// <summary>
		/// Creating a login code and logging in with one share the /v1/logincode prefix; the second
		/// adds /login.
		/// </summary>
		public const string Auth_V1_Login_Code_Create = "/v1/logincode";
		public const string Auth_V1_Login_Code_Login = "/v1/logincode/login";
        #endregion

        #region Directory

        // Directory
        public const string Dir_V1_Directory = "/v1/directory";
		public const string Dir_V1_Employee_Batchupdate = "/v1/employee/batchupdate";
		public const string Dir_V1_Upload = "/v1/upload";
		public const string Dir_V1_Invite = "/v1/invite";
		public const string Dir_V1_Photo_Upload = "/v1/photo/upload";
		/// <summary>
		/// These constant names don't match their paths word for word: this one maps to
		/// /v1/user/number and the next to /v1/user/stats, so match server routes by the string
		/// values.
		/// </summary>
		public const string Dir_V1_Create_Quavotix_Number = "/v1/user/number";
		public const string Dir_V1_Get_User_Data = "/v1/user/stats";

        #endregion

        #region Groups

        public const string Dir_V1_Groups = "/v1/groups";

        #endregion

        #region Push/Backup

        public const string Dir_V1_PushToken = "/v1/push";

        #endregion

        #region Media

        public const string Media_V1_Media_Upload = "/v1/media/upload";

        #endregion

        #region Conferencing/Invites

        public const string Dir_V1_Invite_Conf = "/v1/invite/conf";
		public const string Dir_V1_Company = "/v1/company";

        #endregion

        #region Inbox Notifications
        // notifications
        public const string N_V1_Notifications = "/v1/notifications";
		/// <summary>
		/// Notifications and conversations follow one pattern: a base path, plus date and
		/// reset_badge sub-paths under it.
		/// </summary>
		public const string N_V1_Notifications_Date_Seen = "/v1/notifications/dateseen";
		public const string N_V1_Notifications_Reset_Badge = "/v1/notifications/reset_badge";

		// conversations
		public const string N_V1_Conversations = "/v1/conversations";
		public const string N_V1_Conversations_Date_Read = "/v1/conversations/dateread";
		public const string N_V1_Conversations_Date_Hidden = "/v1/conversations/datehidden";
		public const string N_V1_Conversations_Reset_Badge = "/v1/conversations/reset_badge";

		// messages
		public const string N_V1_ConversationMessages = "/v1/messages";

		// voip
		public const string N_V1_VoipLog = "/v1/voiplog";
		public const string N_V1_VoipLog_DateSeen = "/v1/voiplog/dateseen";
        #endregion

        #region Analytics

        // Tracking
        public const string Track_V1_CrashLog = "/v1/crashlog";
		public const string Track_V1_Log = "/v1/log";

        #endregion

        #region Inbox V2

        // Inbox V2
        public const string N_V2_Inbox = "/v2/inbox";

        #endregion

        #region Conferencing

        /// <summary>
        /// All three conference paths share the /v1/conferences prefix.
        /// </summary>
        public const string N_V1_ConferenceHangup = "/v1/conferences/hangup";
		public const string N_V1_ConferenceByUid = "/v1/conferences/uid";
		public const string N_V1_ConferenceRecordingByUid = "/v1/conferences/recording";

        #endregion

        #region Encryption

        public const string N_V1_Keys = "/v1/keys";

        #endregion

        #region Verification Codes

        /// <summary>
        /// Both verification paths begin with v1 rather than /v1, unlike the rest, and the pin path
        /// extends the create path.
        /// </summary>
        public const string Verify_V1_Code_Create = "v1/verify";
        public const string Verify_V1_Code_Confirm = "v1/verify/pin";

        #endregion
    }
}
