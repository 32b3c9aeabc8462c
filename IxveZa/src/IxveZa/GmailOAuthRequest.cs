using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// A Google account's sign-in: its address and the token the device's account manager gave.
	/// </summary>
	public class GmailOAuthRequest : IOAuthRequest
	{
		[JsonProperty (PropertyName = "authority")]
		public string Authority { get; set; } = "google";

		[JsonProperty (PropertyName = "email_address")]
		public string EmailAddress { get; set; }

		[JsonProperty (PropertyName = "access_token")]
		public string AccessToken { get; set; }
	}
}
