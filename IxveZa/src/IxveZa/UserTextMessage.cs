using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// Payload {"t": text}.
	/// </summary>
	public class UserTextMessage : UserMessageShell
	{
		internal UserTextMessage(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		public string Text { get { return GetPayloadString("t"); } }

		/// <summary>
		/// The payload text as it is, with no brackets, unlike the location and media messages.
		/// </summary>
		public override string GetText()
		{
			return Text;
		}

		public static UserTextMessage CreateOutbound(IConversation conv, ClEmployee author, string plaintext)
		{
			var message = new UserTextMessage(CreateOutboundOta(conv, author, ConversationMessageOta_v1.Type.User_Text,
				new JObject { { "t", plaintext } }));
			message.Conversation = conv;
			return message;
		}
	}
}
