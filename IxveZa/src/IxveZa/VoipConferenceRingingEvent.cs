/*
 * Turns a received ringing payload into a conference event. The command is matched exactly, with
 * case counting: INITIATE sets ringing and Started, and CANCEL clears ringing and sets Finished.
 */
using Newtonsoft.Json;
using System;

namespace IxveZa
{
    public class VoipConferenceRingingEvent : VoipConferenceEvent
    {
        public VoipConferenceRingingEvent()
        {
        }

        [JsonProperty("command")]
        public string Command { get; set; }

        public static new VoipConferenceRingingEvent FromMessage(IInstantMessage message)
        {
            VoipConferenceRingingEvent voipEvent = JsonConvert.DeserializeObject<VoipConferenceRingingEvent>(message.Payload, Serializer.SerializerSettings);
            // Any other command keeps the Ringing and EventType values that came from the
            // deserialized JSON.
            if (voipEvent.Command.Equals("INITIATE")) {
                voipEvent.Ringing = true;
                voipEvent.EventType = VoipConferenceEventType.Started;
            } else if (voipEvent.Command.Equals("CANCEL")) {
                voipEvent.Ringing = false;
                voipEvent.EventType = VoipConferenceEventType.Finished;
            }
            return voipEvent;
        }
    }
}
