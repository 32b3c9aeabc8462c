/*
 * Holds app-wide compile-time constants: a debug flag and log tag, request and result codes,
 * shared preference file and key names, numeric limits and string keys.
 */
using Android.Content;

namespace Quavotix.Android
{
	public static class Consts
	{
	    public const bool DEBUG                                     = true;
	    public const string TAG                                     = "QUAVOTIX";

		/// <summary>
		/// Request codes must stay distinct so that a returned result can be matched to its
		/// request.
		/// </summary>
		public const int REQUEST_ACCOUNT_PICKER                     = 1;
		public const int REQUEST_AUTHORIZATION                      = 2;
		/// <summary>
		/// Matches Android's Activity.RESULT_OK, which is -1, so it can be compared with result
		/// codes in OnActivityResult.
		/// </summary>
		public const int RESULT_OK                                  = -1;
		
		
		
		public const string KEY_ACCOUNT_NAME                        = "authAccount";
		
		
		public const string PREFS_NAME                              = "quavotix_data";
		public const string GOOGLE_USERS_EMAIL                      = "users_email";
		
		public const string GOOGLE_PLUS_PROFILE                     = "https://www.googleapis.com/auth/plus.me";
		
		public const int    SIGNUP_SUCCESS                          = 192;
		
		public const int    MAX_THUMBS_PER_CHATS_CELL               = 9;
		public const int    NUM_MESSAGE_TO_FETCH                    = 20;
		public const int    NUM_IN_CHAT                             = 30;
		
		public const string GCM_SENDER_ID                           = "YOUR_GCM_SENDER_ID";
		//how its saved in shared prefences
		public const string GCM_TOKEN_KEY                  			= "gcm_token";

		public const string COLLEAGUES_ADDRESSBOOK_KEY				= "colleagues";
		
		public const string INCOMMING_CALL_FLAG                     = "call_id";
	}
}
