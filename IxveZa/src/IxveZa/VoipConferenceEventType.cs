using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IxveZa
{
	/// <summary>
	/// The "type" of a conference event, sent by name.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum VoipConferenceEventType
	{
		Started,
		/// <summary>Someone joined, left or was invited.</summary>
		Updated,
		Finished,
		/// <summary>Made by the app itself from a conference it fetched again.</summary>
		Refresh
	}
}
