using Newtonsoft.Json;

namespace IxveZa
{
	public class ClCompany : ClEntity
	{
		[JsonProperty (PropertyName = "name")]
		public string Name { get; set; }

		/// <summary>
		/// The dial-in number of the company's conference bridge.
		/// </summary>
		[JsonProperty (PropertyName = "din")]
		public string VoipConfPhoneNumber { get; set; }

		public override string GetDisplayName ()
		{
			return Name;
		}
	}
}
