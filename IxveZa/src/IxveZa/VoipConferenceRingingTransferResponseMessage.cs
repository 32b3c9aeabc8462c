/*
 * A transfer response whose data is an object naming the destination conference, in place of a
 * string. The base class supplies the source conference id and the response type.
 */
using Newtonsoft.Json;

namespace IxveZa
{
    public class VoipConferenceRingingTransferResponseMessage : VoipConferenceRingingResponseMessageBase
    {
        public VoipConferenceRingingTransferResponseMessage(VoipConferenceRingingResponseType type, 
            VoipConference conference, string confUid) :base(type, conference)
        {
            ReponseData = new VoipConferenceRingingTransferData() { 
                DestinationConferenceUniqueId = confUid
            };
        }
        [JsonProperty("reponse_data")]
        public VoipConferenceRingingTransferData ReponseData { get; set; }
    }
    public class VoipConferenceRingingTransferData
    {
        public VoipConferenceRingingTransferData()
        {
        }
        /// <summary>
        /// Holds the uid of the conference the ring is moved to, serialized as dest_conf_uid.
        /// </summary>
        [JsonProperty("dest_conf_uid")]
        public string DestinationConferenceUniqueId { get; set; }
    }
}
