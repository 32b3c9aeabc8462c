/*
 * Builds the topics used to receive and send conference ringing messages. The subscribe topic
 * keeps + in the group segment and calls InitRegex, leaving GroupId at 0. The publish topic names
 * both the caller and the group and records GroupId. GroupIdFromTopic reads the group back out of
 * a topic of either form.
 */
using System;

namespace IxveZa
{
    public class VoipConferenceRingingEndpoint : InstantMessagingEndpoint
    {
        public VoipConferenceRingingEndpoint()
        {
        }

        public static VoipConferenceRingingEndpoint CreateForSubscribe(int myId)
        {
            VoipConferenceRingingEndpoint endpoint = new VoipConferenceRingingEndpoint();
            endpoint.Topic = string.Format("/clem/ring/g/+/e/{0}", myId);
            endpoint.InitRegex();
            return endpoint;
        }

        public static VoipConferenceRingingEndpoint CreateForPublish(int myId, int groupId)
        {
            return new VoipConferenceRingingEndpoint()
            {
                GroupId = groupId,
                Topic = string.Format("/clem/ring/e/{0}/g/{1}", myId, groupId),
            };
        }

        public int GroupId { get; private set; }

        public static int GroupIdFromTopic(string topic)
        {
            int pos = topic.IndexOf("/g/");
            if (pos < 0)
            {
                return -1;
            }
            // Takes the segment after the first /g/. For example, /clem/ring/g/7/e/3 gives 7/e/3,
            // which splits to 7. int.Parse throws if that segment is not a number.
            return int.Parse(topic.Substring(pos + "/g/".Length).Split('/')[0]);
        }

    }
}
