using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// One group's conference as its screen shows it: what can be done now (start, join, answer,
	/// hang up), the participants, the dial-in number and the unread chat count. It follows the
	/// group's conference events, the ringing, this device's conference call and the messaging
	/// connection between Init and DeInit; its events are raised off the main thread.
	/// </summary>
	public class VoipConferenceViewModel : ViewModelBase
	{
		public enum State
		{
			/// <summary>No messaging connection: nothing can be signalled.</summary>
			PersistentConnectionDead,
			/// <summary>No conference runs; one can be started.</summary>
			GoodToGo,
			/// <summary>The conference rings here.</summary>
			IncomingCall,
			/// <summary>The conference runs without this device; it can be joined.</summary>
			ConferenceInvited,
			/// <summary>This device's call to the conference is being set up or in progress.</summary>
			CallConnecting,
			/// <summary>This device's call to the conference has ended.</summary>
			ConferenceEnding,
			/// <summary>Another call is active.</summary>
			CurrentlyInAnotherVoipCall
		}

		public class VoipConferenceStateChangeEventArgs : EventArgs
		{
			public VoipConferenceStateChangeEventArgs(State newState)
			{
				NewState = newState;
			}

			public State NewState { get; private set; }
		}

		private readonly bool mShowRinging;
		private IConversation mConversation;
		private VoipConference mConference;
		private IVoipCall mWatchedCall;

		public VoipConferenceViewModel(ClGroup group, bool showRinging)
			: base(false)
		{
			Group = group;
			mShowRinging = showRinging;
			ActiveCall = AppServices.VoipConferenceService.FindCall(group.Id);
			Sections = new List<DirectorySection>();
		}

		#region events
		public event EventHandler<VoipConferenceStateChangeEventArgs> StateChanged;
		public event EventHandler MetadataUpdated;
		public event EventHandler NewConversationMessage;
		#endregion

		#region properties
		public ClGroup Group { get; private set; }

		/// <summary>
		/// This device's latest call to the group's conference, also after it ended.
		/// </summary>
		public VoipConferenceCall ActiveCall { get; private set; }

		public bool HaveActiveCall
		{
			get { return ActiveCall != null && ActiveCall.CurrentState.IsActive(); }
		}

		/// <summary>
		/// Null when the count is not known.
		/// </summary>
		public int? UnreadCount
		{
			get { return mConversation != null && mConversation.ReaderInfo != null ? mConversation.ReaderInfo.NumUnread : (int?)null; }
		}

		public IEnumerable<DirectorySection> Sections { get; private set; }

		/// <summary>
		/// The group's conference while it runs, else null.
		/// </summary>
		private VoipConference RunningConference
		{
			get
			{
				var conference = ActiveCall != null && ActiveCall.Conference != null ? ActiveCall.Conference : mConference;
				return conference != null && conference.State == VoipConferenceState.Started ? conference : null;
			}
		}
		#endregion

		#region lifecycle
		protected override void OnInit()
		{
			base.OnInit();
			mConversation = AppServices.InboxService.CreateGroupConversation(Group);
			mConference = AppServices.InboxService.GetLastConference(mConversation);
			ActiveCall = AppServices.VoipConferenceService.FindCall(Group.Id);

			AppServices.InboxService.ConferenceUpdate += InboxService_HandleConferenceUpdate;
			AppServices.InboxService.NewMessages += InboxService_HandleNewMessages;
			AppServices.VoipConferenceService.RingingUpdate += ConferenceService_HandleRingingUpdate;
			AppServices.InstantMessagingService.StateChange += ImService_HandleStateChange;
			WatchCall();

			// Opened for ringing that this device has not set up itself (e.g. from a push): it
			// rings here now, so that it can be answered.
			var running = RunningConference;
			if (mShowRinging && running != null && ActiveCall == null && GetConferenceState() == State.ConferenceInvited)
			{
				AppServices.VoipConferenceService.Ring(running);
				ActiveCall = AppServices.VoipConferenceService.FindCall(Group.Id);
				WatchCall();
			}
		}

		protected override void OnDeInit()
		{
			AppServices.InboxService.ConferenceUpdate -= InboxService_HandleConferenceUpdate;
			AppServices.InboxService.NewMessages -= InboxService_HandleNewMessages;
			AppServices.VoipConferenceService.RingingUpdate -= ConferenceService_HandleRingingUpdate;
			AppServices.InstantMessagingService.StateChange -= ImService_HandleStateChange;
			if (mWatchedCall != null)
			{
				mWatchedCall.StateChanged -= Call_HandleStateChanged;
				mWatchedCall = null;
			}
			base.OnDeInit();
		}
		#endregion

		#region state
		public State GetConferenceState()
		{
			if (AppServices.InstantMessagingService.CurrentState != InstantMessagingServiceState.Online)
			{
				return State.PersistentConnectionDead;
			}
			if (ActiveCall != null && ActiveCall.IsRinging)
			{
				return State.IncomingCall;
			}
			if (HaveActiveCall)
			{
				return State.CallConnecting;
			}
			var other = AppServices.VoipService.GetCurrent();
			if (other != null && other.CurrentState.IsActive())
			{
				return State.CurrentlyInAnotherVoipCall;
			}
			if (ActiveCall != null)
			{
				return State.ConferenceEnding;
			}
			return RunningConference != null ? State.ConferenceInvited : State.GoodToGo;
		}

		public string GetConferenceStateText()
		{
			switch (GetConferenceState())
			{
				case State.PersistentConnectionDead:
					return "No connection";
				case State.IncomingCall:
					return "Incoming conference call";
				case State.ConferenceInvited:
					return "Conference call in progress";
				case State.CallConnecting:
					return "Connecting...";
				case State.ConferenceEnding:
					return "Ended";
				case State.CurrentlyInAnotherVoipCall:
					return "You are in another call";
				default:
					return "Start a conference call";
			}
		}

		public string GetActionButtonText()
		{
			switch (GetConferenceState())
			{
				case State.IncomingCall:
					return "Answer";
				case State.CallConnecting:
					return "Hang Up";
				default:
					return RunningConference != null ? "Join Call" : "Start Call";
			}
		}

		public DinPin GetDinPin()
		{
			var conference = RunningConference ?? mConference;
			if (conference != null && !string.IsNullOrEmpty(conference.VoipConfPhoneNumber))
			{
				return new DinPin { DIN = conference.VoipConfPhoneNumber, PIN = conference.VoipConfPin };
			}
			// Without a conference, the organizer's bridge is where the group meets.
			var owner = Group.EmployeeId.HasValue ? AppServices.DirectoryService.GetEmployeeById(Group.EmployeeId.Value) : null;
			return owner != null && owner.DinPin != null ? owner.DinPin : new DinPin();
		}
		#endregion

		#region actions
		/// <summary>
		/// Answers the ringing conference.
		/// </summary>
		public void JoinConferenceIncoming()
		{
			Join(RunningConference);
		}

		/// <summary>
		/// Joins the running conference, or starts one; with startNew a new conference is started
		/// even if one runs.
		/// </summary>
		public void JoinConferenceOutgoing(bool startNew)
		{
			Join(startNew ? null : RunningConference);
		}

		public void LeaveConference()
		{
			AppServices.VoipConferenceService.Leave(Group.Id);
		}

		/// <summary>
		/// Hangs up whatever call is current and waits until it has ended.
		/// </summary>
		public void HangupOtherVoipCall()
		{
			var other = AppServices.VoipService.GetCurrent();
			if (other != null && other.CurrentState.IsActive())
			{
				if (other.IsGroupCall)
				{
					AppServices.VoipConferenceService.Leave(other.PeerId);
				}
				else
				{
					other.Hangup();
				}
				// The hang-up is queued on the calls' task factory; once an empty task has run
				// after it, the call has ended.
				VoipStatics.TaskFactory.StartNewSync(() => { });
			}
		}

		private void Join(VoipConference conference)
		{
			if (GetConferenceState() == State.CurrentlyInAnotherVoipCall)
			{
				HangupOtherVoipCall();
			}
			try
			{
				ActiveCall = AppServices.VoipConferenceService.Join(Group.Id, conference);
			}
			catch (ActiveCallsExceededException)
			{
				// Another call started meanwhile; the state shows it.
			}
			WatchCall();
			RaiseStateChanged();
		}

		/// <summary>
		/// Invites people to the conference; with addToGroup they also become members of the
		/// group. An ad hoc room's members cannot be changed (GroupExceptionReason.CantChangeAdhoc):
		/// there the invitation itself makes them members. onDone runs once the invitations went out.
		/// </summary>
		public async Task AddParticipants(List<ClEmployee> invitees, bool addToGroup, Action onDone)
		{
			if (invitees.Count > 0)
			{
				if (addToGroup && Group.GroupType != ClGroupType.AdHoc)
				{
					// An owner's save takes the list as the whole membership, so the members stay in it.
					var manager = new GroupManager(Group);
					await manager.AddAndCreateORSaveGroupMembers(manager.Members.Concat(invitees).ToList()).ConfigureAwait(false);
					Group = AppServices.DirectoryService.GetGroup(Group.Id) ?? Group;
				}
				await AppServices.DirectoryService.SendInviteToConferenceCallAsync(Group, invitees).ConfigureAwait(false);
			}
			if (onDone != null)
			{
				onDone();
			}
			MetadataUpdated?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region entries
		/// <summary>
		/// Fills Sections: who is in the call, then the group's other members followed by the
		/// add-participant tile.
		/// </summary>
		public void LoadEntries()
		{
			var dirService = AppServices.DirectoryService;
			var conference = RunningConference;
			var inCall = new DirectorySection("In Call", DirectorySortKey.kDirectorySortKeyNone, "1", "");
			var inCallIds = new HashSet<int>();
			if (conference != null && conference.CurrentParticipants != null)
			{
				foreach (var p in conference.CurrentParticipants.GroupBy(p => p.AggregateKey).Select(g => g.First()))
				{
					var employee = p.EmployeeId != 0 ? dirService.GetEmployeeOrUnknownEmployeeById(p.EmployeeId) : p.ToEmployee();
					inCall.Entries.Add(new ConferenceParticipantEntry(employee, p));
					inCallIds.Add(p.EmployeeId);
				}
			}

			var others = new DirectorySection("Members", DirectorySortKey.kDirectorySortKeyGroups, "2", "");
			var group = dirService.GetGroup(Group.Id) ?? Group;
			foreach (var member in new GroupManager(group, dirService).Members)
			{
				if (!inCallIds.Contains(member.Id))
				{
					others.Entries.Add(new ConferenceParticipantEntry(member));
				}
			}
			others.Entries.Add(new EmptyStateDirectoryEntry(DirectoryEntryType.AddParticipantToCurrentCall));

			var sections = new List<DirectorySection>();
			if (inCall.Entries.Count > 0)
			{
				inCall.Title = string.Format("In Call ({0})", inCall.Entries.Count);
				sections.Add(inCall);
			}
			sections.Add(others);
			Sections = sections;
		}
		#endregion

		#region handlers
		/// <summary>
		/// Follows this device's conference call, and another current call while there is one,
		/// since either one's end changes what the screen offers.
		/// </summary>
		private void WatchCall()
		{
			var call = HaveActiveCall ? ActiveCall.VoipCall : AppServices.VoipService.GetCurrent();
			if (call == mWatchedCall)
			{
				return;
			}
			if (mWatchedCall != null)
			{
				mWatchedCall.StateChanged -= Call_HandleStateChanged;
			}
			mWatchedCall = call;
			if (call != null && IsInitialized)
			{
				call.StateChanged += Call_HandleStateChanged;
			}
		}

		private void RaiseStateChanged()
		{
			StateChanged?.Invoke(this, new VoipConferenceStateChangeEventArgs(GetConferenceState()));
		}

		private void Call_HandleStateChanged(object sender, VoipCallStateChangedEventArgs e)
		{
			if (e.NewState.IsEnded())
			{
				WatchCall();
			}
			RaiseStateChanged();
		}

		private void ConferenceService_HandleRingingUpdate(object sender, VoipConferenceChangeEventArgs e)
		{
			var conference = e.ConferenceEvent.Conference;
			if (conference == null || conference.GroupId != Group.Id)
			{
				return;
			}
			mConference = conference;
			ActiveCall = AppServices.VoipConferenceService.FindCall(Group.Id) ?? ActiveCall;
			WatchCall();
			RaiseStateChanged();
		}

		private void InboxService_HandleConferenceUpdate(object sender, VoipConferenceChangeEventArgs e)
		{
			var conference = e.ConferenceEvent.Conference;
			if (conference == null || conference.GroupId != Group.Id)
			{
				return;
			}
			bool stateChanged = mConference == null || mConference.UniqueId != conference.UniqueId || mConference.State != conference.State;
			mConference = conference;
			// A ringing screen closes on a state change, and the conference it rings for coming in
			// is none; the ringing's end comes from its call.
			if (stateChanged && GetConferenceState() != State.IncomingCall)
			{
				RaiseStateChanged();
			}
			MetadataUpdated?.Invoke(this, EventArgs.Empty);
		}

		private void InboxService_HandleNewMessages(object sender, ConversationMessageEventArgs e)
		{
			if (mConversation != null && e.Conversation != null && e.Conversation.Id == mConversation.Id)
			{
				NewConversationMessage?.Invoke(this, EventArgs.Empty);
			}
		}

		private void ImService_HandleStateChange(object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
		{
			RaiseStateChanged();
		}
		#endregion
	}
}
