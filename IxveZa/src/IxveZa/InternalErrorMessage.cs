using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// Stands in for a message that failed validation or decryption, under the same id and date,
	/// so the chat still shows a line for it. It is not cached, so a later load tries again.
	/// </summary>
	public class InternalErrorMessage : SystemTextMessage
	{
		public InternalErrorMessage(ConversationMessageBase original, string error)
			: base(ErrorOta(original, error))
		{
			Conversation = original.Conversation;
			ReceptionState = original.ReceptionState;
			Error = error;
		}

		public string Error { get; private set; }

		public override bool IsCacheable { get { return false; } }

		private static ConversationMessageOta_v1 ErrorOta(ConversationMessageBase original, string error)
		{
			var ota = original.GetCacheObject();
			ota.MessageType = ConversationMessageOta_v1.Type.System_Text;
			ota.Payload = new JObject { { "t", "This message could not be shown." }, { "error", error } };
			return ota;
		}
	}
}
