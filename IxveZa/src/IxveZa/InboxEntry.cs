using System;
using Quavotix.ViewModels;

namespace IxveZa
{
	/// <summary>
	/// One inbox row: a conversation (with its last message, call log and running conference),
	/// a running conference call, or the empty "my room" placeholder.
	/// </summary>
	public class InboxEntry : DirectoryEntry
	{
		private readonly DirectoryEntryType mEntryType;
		private readonly VoipConference mConference;
		private readonly IInboxService mInboxService;
		private readonly DateTime mCallLogDateSeen;

		/// <param name="callLogDateSeen">Missed calls up to this date count as seen.</param>
		public InboxEntry(Conversation conversation, IInboxService inboxService, DateTime callLogDateSeen)
		{
			mEntryType = DirectoryEntryType.NormalConversation;
			Conversation = conversation;
			mInboxService = inboxService;
			mCallLogDateSeen = callLogDateSeen;
		}

		public InboxEntry(VoipConference conference, IInboxService inboxService)
		{
			mEntryType = DirectoryEntryType.Call;
			mConference = conference;
			mInboxService = inboxService;
		}

		public InboxEntry(DirectoryEntryType placeholderType)
		{
			mEntryType = placeholderType;
		}

		public override DirectoryEntryType EntryType { get { return mEntryType; } }

		public Conversation Conversation { get; private set; }

		public override object Object { get { return (object)Conversation ?? mConference; } }

		protected override string Key {
			get { return EntryType + ":" + (Conversation != null ? Conversation.Id : mConference != null ? mConference.UniqueId : ""); }
		}

		public static bool IsRunning(VoipConference conference)
		{
			return conference != null && conference.State == VoipConferenceState.Started && !conference.EndTime.HasValue;
		}

		/// <summary>
		/// The call of a Call row; for a room, its last conference, running or ended.
		/// </summary>
		public VoipConference GetVoipConference()
		{
			if (mConference != null || Conversation == null) {
				return mConference;
			}
			return mInboxService.GetLastConference(Conversation);
		}

		public VoipCallLogEntry GetVoipCallLog()
		{
			return Conversation == null ? null : mInboxService.GetLastVoipCall(Conversation);
		}

		public ConversationMessageBase GetConversationLastMessage()
		{
			return Conversation == null ? null : Conversation.LastMessage;
		}

		public string GetTitle()
		{
			var dirService = AppServices.DirectoryService;
			var privateConv = Conversation as PrivateConversation;
			if (privateConv != null) {
				return dirService.GetEmployeeOrUnknownEmployeeById(privateConv.PeerId).GetDisplayName();
			}
			var groupConv = Conversation as GroupConversation;
			int groupId = groupConv != null ? groupConv.GroupId : mConference != null ? mConference.GroupId : 0;
			var group = groupId != 0 ? dirService.GetGroup(groupId) : null;
			if (group != null) {
				return group.GetDisplayName();
			}
			if (Conversation != null && !string.IsNullOrEmpty(Conversation.Name)) {
				return Conversation.Name;
			}
			return mEntryType == DirectoryEntryType.Call ? "Conference call" : "My Room";
		}

		/// <summary>
		/// The latest of the last message, the last call and the conference start.
		/// </summary>
		public DateTime RecentTime {
			get {
				var time = DateTime.MinValue;
				if (Conversation != null) {
					time = Conversation.GetLastItemDate();
					var call = GetVoipCallLog();
					if (call != null && call.StartTime > time) {
						time = call.StartTime;
					}
				}
				var conference = GetVoipConference();
				if (conference != null && conference.StartTime > time) {
					time = conference.StartTime;
				}
				return time;
			}
		}

		/// <summary>
		/// Unread messages, or a missed call newer than both the chat's seen date and the call log's.
		/// </summary>
		public bool IsUnread()
		{
			if (Conversation == null) {
				return false;
			}
			if (Conversation.NumUnreadMessages() > 0) {
				return true;
			}
			var call = GetVoipCallLog();
			return call != null && call.CallType == CallType.Missed &&
				call.StartTime > mCallLogDateSeen && call.StartTime > mInboxService.GetDateSeen(Conversation);
		}
	}
}
