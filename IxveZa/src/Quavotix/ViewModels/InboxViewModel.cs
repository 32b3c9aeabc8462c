using System;
using System.Collections.Generic;
using System.Linq;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// The inbox list: running conference calls first, then the conversations that are not
	/// hidden, newest first. It populates again whenever the inbox changes.
	/// </summary>
	public class InboxViewModel : DirectoryViewModelBase
	{
		/// <summary>
		/// Missed calls up to this date have been seen; kept for the life of the process.
		/// </summary>
		static DateTime sCallLogDateSeen = DateTime.MinValue;

		readonly IInboxService mInboxService;
		readonly int mMaxEntries;

		/// <param name="maxEntries">At most this many rows; 0 for all.</param>
		public InboxViewModel(IDirectoryService dirService, IInboxService inboxService, bool init, int maxEntries)
			: base(dirService, init)
		{
			mInboxService = inboxService;
			mMaxEntries = maxEntries;

			// The inbox service holds these handlers weakly, so a dropped model just stops
			// listening.
			mInboxService.Refresh += HandleInboxChanged;
			mInboxService.NewMessages += HandleNewMessages;
			mInboxService.ConferenceUpdate += HandleConferenceUpdate;
		}

		public List<InboxEntry> AllEntries
		{
			get
			{
				var entries = Entries;
				return entries == null ? null : entries.OfType<InboxEntry>().ToList();
			}
		}

		protected override IEnumerable<DirectoryEntry> LoadEntries(bool resetCache = false)
		{
			if (resetCache)
			{
				mInboxService.RefreshAsync(true).Wait();
			}

			// A conversation is a row once it has a message, a call or a conference; a hidden one
			// shows again once something newer than its hiding arrives.
			var conversations = (mInboxService.GetConversations() ?? Enumerable.Empty<Conversation>())
				.Select(c => new InboxEntry(c, mInboxService, sCallLogDateSeen))
				.Where(e => e.GetConversationLastMessage() != null || e.GetVoipCallLog() != null || e.GetVoipConference() != null)
				.Where(e => e.RecentTime > mInboxService.GetDateHidden(e.Conversation))
				.OrderByDescending(e => e.RecentTime)
				.ToList();

			// A running conference gets its own row only when its room's conversation shows none.
			var calls = (mInboxService.GetConferenceCallLog() ?? Enumerable.Empty<VoipConference>())
				.Where(InboxEntry.IsRunning)
				.Where(c => !conversations.Any(e => (e.Conversation as GroupConversation)?.GroupId == c.GroupId))
				.OrderByDescending(c => c.StartTime)
				.Select(c => new InboxEntry(c, mInboxService));

			var entries = calls.Concat(conversations);
			if (mMaxEntries > 0)
			{
				entries = entries.Take(mMaxEntries);
			}
			return entries.Cast<DirectoryEntry>().ToList();
		}

		/// <summary>
		/// The inbox is one flat list.
		/// </summary>
		protected override IList<DirectorySection> GetSortedSections(IList<DirectoryEntry> entries)
		{
			return new List<DirectorySection>();
		}

		/// <summary>
		/// Marks every call in the log as seen, here and on the server (/v1/voiplog/dateseen).
		/// </summary>
		public void MarkVoipCallLogsAsRead()
		{
			var dateSeen = DateTime.UtcNow;
			sCallLogDateSeen = dateSeen;
			ClTask.Run(() =>
			{
				try
				{
					AppServices.BackendClient.Post<BackendResponse>(
						AppServices.AuthService.User,
						BackendEndpoints.N_V1_VoipLog_DateSeen,
						null,
						new Dictionary<string, object> { { "date_seen", dateSeen } });
				}
				catch (Exception ex)
				{
					AppServices.TrackingService.Error("async error", "InboxViewModel.MarkVoipCallLogsAsRead failed: " + ex.Message);
				}
			});
		}

		void HandleInboxChanged(object sender, EventArgs e)
		{
			StartPopulateModel(false);
		}

		void HandleNewMessages(object sender, ConversationMessageEventArgs e)
		{
			StartPopulateModel(false);
		}

		void HandleConferenceUpdate(object sender, VoipConferenceChangeEventArgs e)
		{
			StartPopulateModel(false);
		}
	}
}
