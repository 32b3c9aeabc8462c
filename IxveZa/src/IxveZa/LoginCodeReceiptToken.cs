using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// Proof that a login code was sent; it goes back with the code.
	/// </summary>
	public class LoginCodeReceiptToken
	{
		[JsonProperty (PropertyName = "receipt_token")]
		public string ReceiptToken { get; set; }
	}
}
