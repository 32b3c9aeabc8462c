using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// Payload {"h": image hash from /v1/media/upload}.
	/// </summary>
	public class UserMediaMessage : UserMessageShell
	{
		internal UserMediaMessage(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		public string ImageHash { get { return GetPayloadString("h"); } }

		/// <summary>
		/// The text is fixed. The image hash is never part of it.
		/// </summary>
		public override string GetText()
		{
			return "[image]";
		}

		public static UserMediaMessage CreateOutbound(IConversation conv, ClEmployee author, string imageHash)
		{
			// The key h must match the one ImageHash reads.
			var message = new UserMediaMessage(CreateOutboundOta(conv, author, ConversationMessageOta_v1.Type.User_Media,
				new JObject { { "h", imageHash } }));
			message.Conversation = conv;
			return message;
		}
	}
}
