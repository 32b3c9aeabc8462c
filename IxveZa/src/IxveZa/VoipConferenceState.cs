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
		/// <summary>The call has ended; the screens read it as Terminated or Expired too.</summary>
		Finished,
		Terminated = Finished,
		Expired = Finished
	}
}
