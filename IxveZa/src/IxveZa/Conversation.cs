using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// One inbox conversation as the backend sends it (/v2/inbox, POST /v1/conversations), with
	/// its last message and this user's read state kept up to date locally.
	/// </summary>
	public abstract class Conversation : IConversation
	{
		#region Wire properties

		[JsonProperty("id")]
		public string Id { get; private set; }

		[JsonProperty("type")]
		public ConversationType ConversationType { get; protected set; }

		[JsonProperty("company_id")]
		public int CompanyId { get; private set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("kid")]
		public string KeyId { get; set; }

		[JsonProperty("date_created")]
		public DateTime DateCreated { get; private set; }

		[JsonProperty("date_hidden")]
		public DateTime DateHidden { get; set; }

		[JsonProperty("message_count")]
		public int MessageCount { get; set; }

		[JsonProperty("reader_info")]
		public ConversationReaderInfo ReaderInfo { get; set; }

		[JsonProperty("conf_access_code")]
		public string ConferenceAccessCode { get; set; }

		/// <summary>
		/// Read only: the message dict becomes LastMessage.
		/// </summary>
		[JsonProperty("last_message", NullValueHandling = NullValueHandling.Ignore)]
		private JObject LastMessageDict {
			get { return null; }
			set { LastMessage = value == null ? null : ConversationMessageBase.FromDict(value); }
		}

		#endregion

		private ConversationMessageBase mLastMessage;

		[JsonIgnore]
		public ConversationMessageBase LastMessage {
			get { return mLastMessage; }
			set {
				mLastMessage = value;
				if (value != null) {
					value.Conversation = this;
				}
			}
		}

		/// <summary>
		/// Builds a PrivateConversation or a GroupConversation, by "type".
		/// </summary>
		public static Conversation FromDictionary(JObject dict)
		{
			var type = (ConversationType)(int)dict["type"];
			switch (type) {
			case ConversationType.Private:
				return dict.ToObject<PrivateConversation>(Serializer.DefaultSerializer);
			case ConversationType.Group:
				return dict.ToObject<GroupConversation>(Serializer.DefaultSerializer);
			default:
				throw new ArgumentException("Unknown conversation type " + type);
			}
		}

		public abstract IEnumerable<ConversationParticipant> GetParticipants(IDirectoryService dirService = null);

		public abstract string GetBannerText(out bool flag);

		/// <summary>
		/// An ad hoc call group: a nameless ad hoc room of at most two members.
		/// </summary>
		public virtual bool IsAdhocCall(IDirectoryService dirService = null)
		{
			return false;
		}

		public IInstantMessagingEndpoint GetEndPoint()
		{
			return ConversationEndpoint.CreateForPublish(Id);
		}

		public IInstantMessagingEndpoint GetReadReceiptEndPoint()
		{
			return ConversationEndpoint.CreateForReadReceipt(Id);
		}

		public int NumUnreadMessages()
		{
			return ReaderInfo == null ? 0 : ReaderInfo.NumUnread;
		}

		public VoipConference GetLastConference()
		{
			return AppServices.InboxService.GetLastConference(this);
		}

		/// <summary>
		/// The date of the latest message, or of the conversation itself while it has none.
		/// </summary>
		public DateTime GetLastItemDate()
		{
			return LastMessage == null ? DateCreated : LastMessage.DateSent;
		}

		public override string ToString()
		{
			return string.Format("[{0}: Id={1}]", GetType().Name, Id);
		}
	}
}
