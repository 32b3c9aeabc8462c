using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IxveZa
{
	/// <summary>
	/// The "state" of a conference, sent by name.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum VoipConferenceState
	{
		/// <summary>Running: the bridge takes joins.</summary>
		Started,
		/// <summary>The call has ended; nobody is left in it.</summary>
		Finished,
		/// <summary>Closed by the bridge; it cannot be joined again.</summary>
		Terminated,
		/// <summary>Ended long enough ago to be shown as history only.</summary>
		Expired
	}
}
