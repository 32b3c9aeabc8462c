/*
 * A ringing response whose response_data is a plain string, empty unless given. The base class
 * supplies the conference id and the response type.
 */
using Newtonsoft.Json;

namespace IxveZa
{
    public class VoipConferenceRingingResponseMessage : VoipConferenceRingingResponseMessageBase
    {
        public VoipConferenceRingingResponseMessage(VoipConferenceRingingResponseType type,
            VoipConference conference, string data = "") :base(type, conference)
        {
            ReponseData = data;
        }

        [JsonProperty("response_data")]
        public string ReponseData { get; set; }
    }
}
