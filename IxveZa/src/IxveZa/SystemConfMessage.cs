using System;

namespace IxveZa
{
	/// <summary>
	/// A conference event: started, ended, or the log of a finished call. Payload {"uid":
	/// conference uid, "st": start time, "et": end time}, times as ISO 8601.
	/// </summary>
	public class SystemConfMessage : ConversationMessageBase
	{
		internal SystemConfMessage(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		public static bool IsType(ConversationMessageBase m)
		{
			return m is SystemConfMessage;
		}

		public static bool IsLogType(ConversationMessageBase m)
		{
			return IsType(m) && m.MessageType == ConversationMessageOta_v1.Type.Conf_Log;
		}

		public string ConferenceUniqueId { get { return GetPayloadString("uid"); } }
		public DateTime? StartTime { get { return GetTime("st"); } }
		public DateTime? EndTime { get { return GetTime("et"); } }

		private DateTime? GetTime(string key)
		{
			var token = Payload[key];
			if (token == null || token.Type == Newtonsoft.Json.Linq.JTokenType.Null) {
				return null;
			}
			return token.ToObject<DateTime>(Serializer.DefaultSerializer).ToUniversalTime();
		}

		public override string GetText()
		{
			switch (MessageType) {
			case ConversationMessageOta_v1.Type.Conf_Start:
				return "Conference call started";
			case ConversationMessageOta_v1.Type.Conf_End:
				return "Conference call ended";
			default:
				// A call's log line reads as the chat shows it, e.g. "Conference Call, 0:16".
				var conversation = Conversation as IxveZa.Conversation;
				return conversation == null || !StartTime.HasValue || !EndTime.HasValue ? "Call"
					: ChatViewModel.TextOfConferenceCallLog(ChatViewModel.GetTypeOfConferencCall(conversation, this), conversation, this);
			}
		}
	}
}
