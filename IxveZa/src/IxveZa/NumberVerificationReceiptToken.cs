using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// Reply of a phone number verification request; the receipt goes back with the code.
	/// </summary>
	public class NumberVerificationReceiptToken
	{
		[JsonProperty(PropertyName = "receipt")]
		public string ReceiptToken { get; set; }
	}
}
