/*
 * Holds the fields that every ringing response serializes: the conference uid and the name of the
 * response type. It also keeps the conference, which is not serialized, to work out where the
 * response is published.
 */
using Newtonsoft.Json;
using System;

namespace IxveZa
{
    public class VoipConferenceRingingResponseMessageBase
    {
        public VoipConferenceRingingResponseMessageBase(VoipConferenceRingingResponseType type, 
            VoipConference conference)
        {
            if (conference == null) {
                throw new Exception("Conference object was null");
            }
            Conference = conference;
            ConferenceUniqueId = conference.UniqueId;
            // The enum member name is sent as text, not as its number.
            ReponseType = type.ToString();
        }
        [JsonProperty("conf_uid")]
        public string ConferenceUniqueId { get; set; }
        [JsonProperty("response_type")]
        public string ReponseType { get; set; }
        private int GroupId { get; set; }
        private VoipConference Conference { get; set; }

        /// <summary>
        /// Joins the local user's directory id with the conference's group. For example, user 3 and
        /// group 7 give /clem/ring/e/3/g/7.
        /// </summary>
        public VoipConferenceRingingEndpoint GetPublishEndpoint()
        {
            return VoipConferenceRingingEndpoint.CreateForPublish(
                AppServices.DirectoryService.GetSelf().Id, Conference.GroupId);
        }
    }
}
