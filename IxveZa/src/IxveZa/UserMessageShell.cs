using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// A user's message as it arrives, payload still encrypted. Decrypt gives the text, media or
	/// location message; those derive from this class and send themselves encrypted.
	/// </summary>
	public class UserMessageShell : ConversationMessageBase
	{
		internal UserMessageShell(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		/// <summary>
		/// True while the message still needs Decrypt.
		/// </summary>
		public static bool IsUserShellType(ConversationMessageBase m)
		{
			return m != null && m.GetType() == typeof(UserMessageShell);
		}

		/// <summary>
		/// User content, shown as a bubble rather than a meta line.
		/// </summary>
		public static bool IsUserCompatibleType(ConversationMessageBase m)
		{
			return m is UserMessageShell;
		}

		public override bool Validate(bool strict, out string error)
		{
			if (!base.Validate(strict, out error)) {
				return false;
			}
			if (string.IsNullOrEmpty(AuthorId)) {
				error = "Message " + Id + " without author id";
			}
			return error == null;
		}

		public override string GetText()
		{
			return IsUserShellType(this) ? "…" : null;
		}

		/// <summary>
		/// Throws when the key cannot be had or the payload does not decrypt.
		/// </summary>
		public ConversationMessageBase Decrypt(MessageEncryptionHelper keys)
		{
			var ota = GetCacheObject();
			ota.Payload = keys.Decrypt(ota.Payload);
			var message = FromPlainOta(ota);
			message.Conversation = Conversation;
			message.ReceptionState = ReceptionState;
			return message;
		}

		public string GenerateOutboundJson(MessageEncryptionHelper keys)
		{
			var ota = GetCacheObject();
			ota.Payload = keys.Encrypt(Conversation, ota.Payload);
			return JsonConvert.SerializeObject(ota, Formatting.None, Serializer.SerializerSettings);
		}

		internal static UserMessageShell FromPlainOta(ConversationMessageOta_v1 ota)
		{
			switch (ota.MessageType) {
			case ConversationMessageOta_v1.Type.User_Media:
				return new UserMediaMessage(ota);
			case ConversationMessageOta_v1.Type.User_Location:
				return new UserLocationMessage(ota);
			default:
				return new UserTextMessage(ota);
			}
		}

		/// <summary>
		/// A new message of ours: a fresh id, sent now. The server hands it back under the same id.
		/// </summary>
		protected static ConversationMessageOta_v1 CreateOutboundOta(IConversation conv, ClEmployee author, ConversationMessageOta_v1.Type type, JObject payload)
		{
			return new ConversationMessageOta_v1 {
				ConversationId = conv.Id,
				Id = Guid.NewGuid().ToString("N"),
				MessageType = type,
				DateSent = DateTime.UtcNow,
				AuthorId = author.Id.ToString(),
				AuthorEmail = author.EmailAddress,
				Version = 1,
				Payload = payload,
				Transport = "mqtt"
			};
		}
	}
}
