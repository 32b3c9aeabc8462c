using System;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// Keeps this device's conference call: answers the bridge's ringing, joins or starts a
	/// group's conference through the voip service, and leaves it. The media of a conference is
	/// a group call to the bridge (see IVoipService).
	/// </summary>
	public class VoipConferenceService
	{
		private readonly IAuthenticationService mAuthService;
		private readonly IDirectoryService mDirService;
		private readonly IInstantMessagingService mImService;
		private readonly IBackendClient mBackendClient;
		private readonly IInboxService mInboxService;
		private readonly object mSync = new object();

		private VoipConferenceRingingEndpoint mRingingEndpoint;
		private VoipConferenceCall mCurrent;

		public VoipConferenceService(IAuthenticationService authService, IDirectoryService dirService, IInstantMessagingService imService, IBackendClient backendClient, IInboxService inboxService)
		{
			mAuthService = authService;
			mAuthService.StateChange += AuthService_HandleStateChange;
			mDirService = dirService;
			mDirService.StateChange += DirService_HandleStateChange;
			mImService = imService;
			mImService.StateChange += ImService_HandleStateChange;
			mBackendClient = backendClient;
			mInboxService = inboxService;

			Init();
		}

		#region events
		/// <summary>
		/// Ringing started (Ringing set) or stopped for a conference; raised off the main thread
		/// after the ringing call was set up or ended.
		/// </summary>
		public event EventHandler<VoipConferenceChangeEventArgs> RingingUpdate
		{
			add { mRingingUpdate += WeakEventHandler<VoipConferenceChangeEventArgs>.Create(value, h => mRingingUpdate -= h); }
			remove { mRingingUpdate -= WeakEventHandler<VoipConferenceChangeEventArgs>.EventFindWeakHandler(mRingingUpdate, value); }
		}
		private EventHandler<VoipConferenceChangeEventArgs> mRingingUpdate = delegate { };
		#endregion

		#region service state logic
		/// <summary>
		/// Subscribes to ringing once the own id is known and messaging is online; the messaging
		/// service renews the subscription on every reconnect.
		/// </summary>
		private void Init()
		{
			lock (mSync)
			{
				if (mRingingEndpoint != null || mDirService.CurrentState == DirectoryServiceState.Uninitialized || mImService.CurrentState != InstantMessagingServiceState.Online)
				{
					return;
				}
				mRingingEndpoint = VoipConferenceRingingEndpoint.CreateForSubscribe(mDirService.GetSelf().Id);
			}
			mImService.Subscribe(mRingingEndpoint, IMService_HandleRinging);
			mInboxService.ConferenceUpdate += InboxService_HandleConferenceUpdate;
		}

		private void Deinit()
		{
			mAuthService.StateChange -= AuthService_HandleStateChange;
			mDirService.StateChange -= DirService_HandleStateChange;
			mImService.StateChange -= ImService_HandleStateChange;
			if (mRingingEndpoint != null)
			{
				mImService.Unsubscribe(mRingingEndpoint, IMService_HandleRinging);
			}
		}

		void AuthService_HandleStateChange(object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e)
		{
			switch (e.NewState)
			{
				case AuthenticationServiceState.BuildExpired:
				case AuthenticationServiceState.LoggedOut:
				case AuthenticationServiceState.SessionExpired:
					Deinit();
					break;
			}
		}

		void DirService_HandleStateChange(object sender, ClServiceStateChangeEventArgs<DirectoryServiceState> e)
		{
			Init();
		}

		void ImService_HandleStateChange(object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
		{
			Init();
		}
		#endregion

		#region current call
		/// <summary>
		/// The conference call in progress, once its conference is known; null otherwise.
		/// </summary>
		public VoipConferenceCall GetCurrent()
		{
			var current = mCurrent;
			if (current == null || current.Conference == null || current.CurrentState.IsEnded())
			{
				return null;
			}
			return current;
		}

		/// <summary>
		/// The latest conference call of the group, also while it is ending or after it ended.
		/// </summary>
		public VoipConferenceCall FindCall(int groupId)
		{
			var current = mCurrent;
			return current != null && current.GroupId == groupId ? current : null;
		}

		/// <summary>
		/// Answers the group's ringing, or joins its running conference, or starts a new one.
		/// Throws ActiveCallsExceededException while another call is active.
		/// </summary>
		public VoipConferenceCall Join(int groupId, VoipConference conference)
		{
			IVoipCall call;
			bool running;
			VoipConferenceCall joined;
			lock (mSync)
			{
				var current = FindCall(groupId);
				if (current != null && current.CurrentState.IsActive())
				{
					if (current.IsRinging)
					{
						current.VoipCall.Accept();
						if (current.Conference != null)
						{
							Respond(current.Conference, VoipConferenceRingingResponseType.Accept);
						}
					}
					return current;
				}

				running = conference != null && conference.State == VoipConferenceState.Started;
				call = running
					? AppServices.VoipService.StartIncomingGroupCall(groupId, conference.UniqueId)
					: AppServices.VoipService.StartGroupCall(groupId);
				joined = mCurrent = new VoipConferenceCall(groupId, running ? conference : null, call);
			}
			// Ring opens the audio session. Joining a running conference needs no asking, so that
			// call is accepted at once; a new one is offered to the bridge straight away.
			RingQuietly(call);
			if (running)
			{
				call.Accept();
			}
			return joined;
		}

		/// <summary>
		/// Declines the group's ringing, or hangs up its call.
		/// </summary>
		public void Leave(int groupId)
		{
			var current = FindCall(groupId);
			if (current == null || current.CurrentState.IsEnded())
			{
				// A group call started past this service is simply hung up.
				var call = AppServices.VoipService.GetCurrent();
				if (call != null && call.IsGroupCall && call.PeerId == groupId && call.CurrentState.IsActive())
				{
					call.Hangup();
				}
				return;
			}
			if (current.IsRinging)
			{
				if (current.Conference != null)
				{
					Respond(current.Conference, VoipConferenceRingingResponseType.Reject);
				}
				current.VoipCall.Reject();
			}
			else
			{
				current.VoipCall.Hangup();
				// Without messaging the bye cannot reach the bridge, so the backend is told.
				if (mImService.CurrentState != InstantMessagingServiceState.Online && current.Conference != null)
				{
					string uid = current.Conference.UniqueId;
					ClTask.Run(() => mBackendClient.Post(mAuthService.User, BackendEndpoints.N_V1_ConferenceHangup, null, new { conf_uid = uid }));
				}
			}
		}

		/// <summary>
		/// Tells the bridge how this device answered the conference's ringing.
		/// </summary>
		public void Respond(VoipConference conference, VoipConferenceRingingResponseType type, string data = "")
		{
			var message = new VoipConferenceRingingResponseMessage(type, conference, data);
			mImService.Send(message.GetPublishEndpoint(), new InstantMessage { Payload = JsonConvert.SerializeObject(message) }, false);
		}

		private static bool RingQuietly(IVoipCall call)
		{
			try
			{
				call.Ring();
				return true;
			}
			catch (Exception)
			{
				// The audio is taken; Ring has ended the call.
				return false;
			}
		}
		#endregion

		#region handlers
		private void IMService_HandleRinging(object sender, InstantMessagingEventArgs e)
		{
			if (string.IsNullOrEmpty(e.Message.Payload))
			{
				return;
			}
			VoipConferenceRingingEvent ringingEvent;
			try
			{
				ringingEvent = VoipConferenceRingingEvent.FromMessage(e.Message);
			}
			catch (Exception)
			{
				// invalid message
				return;
			}
			var conference = ringingEvent.Conference;
			if (conference == null)
			{
				return;
			}
			if (conference.GroupId == 0)
			{
				conference.GroupId = VoipConferenceRingingEndpoint.GroupIdFromTopic(e.Topic);
			}

			if (ringingEvent.Ringing)
			{
				Ring(conference);
			}
			else
			{
				StopRinging(conference);
			}
			mRingingUpdate(this, new VoipConferenceChangeEventArgs(ringingEvent));
		}

		/// <summary>
		/// Rings through an incoming group call that joins the conference once accepted. While
		/// another call is active the bridge is told Busy.
		/// </summary>
		public void Ring(VoipConference conference)
		{
			IVoipCall call = null;
			lock (mSync)
			{
				var other = AppServices.VoipService.GetCurrent();
				if (other != null && other.CurrentState.IsActive())
				{
					if (!other.IsGroupCall || other.PeerId != conference.GroupId)
					{
						Respond(conference, VoipConferenceRingingResponseType.Busy);
					}
					return;
				}
				try
				{
					call = AppServices.VoipService.StartIncomingGroupCall(conference.GroupId, conference.UniqueId);
				}
				catch (ActiveCallsExceededException)
				{
					Respond(conference, VoipConferenceRingingResponseType.Busy);
					return;
				}
				mCurrent = new VoipConferenceCall(conference.GroupId, conference, call);
			}
			if (!RingQuietly(call))
			{
				Respond(conference, VoipConferenceRingingResponseType.Busy);
			}
		}

		/// <summary>
		/// The ringing was cancelled, e.g. answered on another device: an unanswered ringing call
		/// for that conference ends.
		/// </summary>
		private void StopRinging(VoipConference conference)
		{
			var current = mCurrent;
			if (current != null && current.IsRinging && current.Conference != null && current.Conference.UniqueId == conference.UniqueId)
			{
				current.VoipCall.Hangup();
			}
		}

		/// <summary>
		/// Learns the conference of a call this device started, and keeps its data current.
		/// </summary>
		private void InboxService_HandleConferenceUpdate(object sender, VoipConferenceChangeEventArgs e)
		{
			var conference = e.ConferenceEvent.Conference;
			var current = mCurrent;
			if (conference == null || current == null || current.GroupId != conference.GroupId)
			{
				return;
			}
			// An ended call still learns that its conference finished, so it no longer looks running.
			if (current.Conference == null ? conference.State == VoipConferenceState.Started && !current.CurrentState.IsEnded() : current.Conference.UniqueId == conference.UniqueId)
			{
				current.Conference = conference;
			}
		}
		#endregion
	}
}
