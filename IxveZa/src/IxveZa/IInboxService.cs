/*
 * Manages the inbox of private and group conversations. It tracks each conversation's seen and
 * hidden dates, gives cached and fetched messages, and sends text, media and location messages. It
 * also handles read receipt subscriptions and the conference and call logs. Refreshes, new
 * messages and conference changes are raised as events.
 */
using System;
using System.Threading.Tasks;
using Android.OS;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SQLite;

namespace IxveZa
{
	public interface IInboxService : IServiceBase<InboxServiceState>
	{
		event EventHandler<EventArgs> Refresh;

		/// <summary>
		/// force defaults to false.
		/// </summary>
		Task RefreshAsync(bool force = false);
		
		bool HasData();
		
		/// <summary>
		/// saveImmediate defaults to false.
		/// </summary>
		Task ResetBadgeCounterAsync(int count, bool saveImmediate = false);
		
		Task SetDateSeenAsync(IConversation conv, DateTime date);
		/// <summary>
		/// Unlike the async setter, this takes the message seen and a flag saying whether to send
		/// an update.
		/// </summary>
		void SetDateSeen(IConversation conv, ConversationMessageBase message, bool sendUpdate);
		DateTime GetDateSeen(IConversation conv);
		
		Task SetDateHiddenAsync(IConversation conv, DateTime date);
		DateTime GetDateHidden(IConversation conv);

		event EventHandler<ConversationMessageEventArgs> NewMessages;

		Conversation GetConversation(string conversationId);
		Conversation GetConversationFromAccessCode(string accessCode);

		IEnumerable<Conversation> GetConversations();

		PrivateConversation CreatePrivateConversation(ClEmployee peer);
		/// <summary>
		/// Each create method has both a synchronous form and an async form. The matching Exists
		/// check takes the same peer or group.
		/// </summary>
		Task<PrivateConversation> CreatePrivateConversationAsync(ClEmployee peer);
		bool PrivateConversationExists(ClEmployee peer);

		GroupConversation CreateGroupConversation(ClGroup group);
		Task<GroupConversation> CreateGroupConversationAsync(ClGroup group);
		bool GroupConversationExists(ClGroup group);

		ConversationMessageBase GetCachedMessage(IConversation conversation, string messageId);
		IList<ConversationMessageBase> GetCachedMessages(IConversation conversation);

		/// <summary>
		/// The cached getters are synchronous. These overloads take either a receipt flag or a
		/// message limit, and the limit form can add optional before and after dates.
		/// </summary>
		Task<IList<ConversationMessageBase>> GetMessagesAsync(IConversation conversation, bool withReceipts);
		Task<IList<ConversationMessageBase>> GetMessagesAsync(IConversation conversation, int maxMessages);
		Task<IList<ConversationMessageBase>> GetMessagesAsync(IConversation conversation, int maxMessages, DateTime? beforeDate, DateTime? afterDate);

		UserTextMessage SendMessage(IConversation conversation, string text);
		UserMediaMessage SendMessage(IConversation conversation, string mimeType, string imageHash);
		UserLocationMessage SendMessage(IConversation conversation, double latitude, double longitude);

		/// <summary>
		/// Pair each subscription with UnsubscribeToReadReceipt for the same conversation.
		/// Unsubscribing takes no callback.
		/// </summary>
		void SubscribeToReadReceipt(IConversation conversation, Action<ConversationMessageReadEventArgs> eventCallback);
		void UnsubscribeToReadReceipt(IConversation conversation);
		IList<ReadReceipt> GetCachedMessageReads(IConversation conversation);

		event EventHandler<VoipConferenceChangeEventArgs> ConferenceUpdate;

		VoipConference GetLastConference(IConversation conversation);
		Task<VoipConference> GetConferenceAsync(string uid);
		IEnumerable<VoipConference> GetConferenceCallLog();

		VoipCallLogEntry GetLastVoipCall(IConversation conv);
		IEnumerable<VoipCallLogEntry> GetVoipCallLog(IConversation conv);
		Task<string> GetConferenceAudio(string audioUrl);
	}
}
