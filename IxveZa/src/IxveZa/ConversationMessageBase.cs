using System;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// One chat item over its wire record. Messages are equal when their ids are, so a pending
	/// message and its confirmed copy are the same item.
	/// </summary>
	public abstract class ConversationMessageBase
	{
		private IConversation mConversation;

		protected ConversationMessageBase(ConversationMessageOta_v1 ota)
		{
			Ota = ota;
		}

		protected ConversationMessageOta_v1 Ota { get; private set; }

		/// <summary>
		/// Null when the record has none. Two id-less messages compare equal.
		/// </summary>
		public string Id { get { return Ota.Id; } }
		public string AuthorId { get { return Ota.AuthorId; } }
		public string AuthorEmail { get { return Ota.AuthorEmail; } }
		public DateTime DateSent { get { return Ota.DateSent; } }
		public ConversationMessageOta_v1.Type MessageType { get { return Ota.MessageType; } }

		public IConversation Conversation {
			get { return mConversation; }
			set {
				mConversation = value;
				if (value != null) {
					// Setting null leaves the earlier conversation id on the wire record.
					Ota.ConversationId = value.Id;
				}
			}
		}

		public ConversationMessageReceptionState ReceptionState { get; set; }

		/// <summary>
		/// Relies on enum order: only types declared before Notification_Render_Snapshot count.
		/// </summary>
		public virtual bool IsCacheable { get { return MessageType < ConversationMessageOta_v1.Type.Notification_Render_Snapshot; } }
		public virtual bool IsLastMessageable { get { return MessageType < ConversationMessageOta_v1.Type.Notification_Render_Snapshot; } }

		/// <summary>
		/// Reading creates and stores an empty payload, so even a read adds a payload to the
		/// record.
		/// </summary>
		protected JObject Payload { get { return Ota.Payload ?? (Ota.Payload = new JObject()); } }

		/// <summary>
		/// Strict also asks for the author's e-mail.
		/// </summary>
		public virtual bool Validate(bool strict, out string error)
		{
			error = null;
			// Checks run in order and report only the first failure.
			if (string.IsNullOrEmpty(Id)) {
				error = "Message without id";
			} else if (DateSent == default(DateTime)) {
				error = "Message " + Id + " without date";
			} else if (strict && string.IsNullOrEmpty(AuthorEmail)) {
				error = "Message " + Id + " without author";
			}
			return error == null;
		}

		public ConversationMessageOta_v1 GetCacheObject()
		{
			return Ota.Copy();
		}

		public virtual string GetText()
		{
			return null;
		}

		protected string GetPayloadString(string key)
		{
			var token = Payload[key];
			// A missing key and a JSON null both give null. Other tokens give their ToString text.
			return token == null || token.Type == JTokenType.Null ? null : token.ToString();
		}

		public static ConversationMessageBase FromDict(JObject dict)
		{
			return FromOta(dict.ToObject<ConversationMessageOta_v1>(Serializer.DefaultSerializer));
		}

		/// <summary>
		/// Picks the class by type. User content whose payload is still encrypted stays a shell.
		/// </summary>
		public static ConversationMessageBase FromOta(ConversationMessageOta_v1 ota)
		{
			// An unspecified kind is taken as already UTC, while local times are converted. For
			// example, 10:00 unspecified stays 10:00 UTC.
			ota.DateSent = ota.DateSent.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(ota.DateSent, DateTimeKind.Utc) : ota.DateSent.ToUniversalTime();
			switch (ota.MessageType) {
			case ConversationMessageOta_v1.Type.User_Text:
			case ConversationMessageOta_v1.Type.User_Media:
			case ConversationMessageOta_v1.Type.User_Location:
				return MessageEncryptionHelper.IsEncrypted(ota.Payload) ? new UserMessageShell(ota) : UserMessageShell.FromPlainOta(ota);
			case ConversationMessageOta_v1.Type.Group_Created:
			case ConversationMessageOta_v1.Type.Group_Members_Added:
			case ConversationMessageOta_v1.Type.Group_Members_Removed:
			case ConversationMessageOta_v1.Type.Group_Renamed:
				return new SystemGroupMessage(ota);
			case ConversationMessageOta_v1.Type.Conf_Start:
			case ConversationMessageOta_v1.Type.Conf_End:
			case ConversationMessageOta_v1.Type.Conf_Log:
				return new SystemConfMessage(ota);
			// Unknown types fall back to plain system text.
			default:
				return new SystemTextMessage(ota);
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as ConversationMessageBase;
			// Only the id counts; type and content are ignored.
			return other != null && other.Id == Id;
		}

		public override int GetHashCode()
		{
			// Matches Equals, and a null id hashes to 0.
			return Id == null ? 0 : Id.GetHashCode();
		}
	}
}
