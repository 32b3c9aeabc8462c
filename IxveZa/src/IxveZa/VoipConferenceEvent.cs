/*
 * Models a conference event read from an instant message's JSON payload, where the "type" and
 * "conf" keys fill EventType and Conference; FromMessage parses it with the shared
 * Serializer.SerializerSettings.
 */
using Newtonsoft.Json;

namespace IxveZa
{
    public class VoipConferenceEvent
    {
        public VoipConferenceEvent()
        {
        }

        [JsonProperty(PropertyName = "type")]
        public VoipConferenceEventType EventType { get; set; }

        [JsonProperty(PropertyName = "conf")]
        public VoipConference Conference { get; set; }

        public bool Ringing { get; set; }

        public static VoipConferenceEvent FromMessage(IInstantMessage message)
        {
            return JsonConvert.DeserializeObject<VoipConferenceEvent>(message.Payload, Serializer.SerializerSettings);
        }
    }
}
