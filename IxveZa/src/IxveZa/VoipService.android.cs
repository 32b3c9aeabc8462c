/*
 * Keeps at most one active voice call and routes signal traffic from instant messaging to it. The
 * service is Active only after it has initialized against the directory and IM services and
 * telephony is idle. Each dependency's state change re-runs Init and SetServiceState, and a logout
 * or expired session tears the service down. Each incoming message is parsed and acknowledged,
 * then either delivered to its call's signal channel or, for a new offer, turned into an
 * IncomingCall or answered busy. CallList holds the current call plus a short history, so late
 * messages for finished calls still find their call object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EventArgs = System.EventArgs;
using ClWebRTC;
using Newtonsoft.Json;
using Voip.Core;

namespace IxveZa
{
	public class VoipService : ClServiceBase<VoipServiceState>, IVoipService
	{
		/// <summary>
		/// Locks on itself; the service also locks this same instance around check-then-set
		/// sequences, which works because monitors are re-entrant.
		/// </summary>
		private class CallList
		{
			private const int MaxHistorySize = 10;
			/// <summary>
			/// Most recent first; capped at MaxHistorySize, with the oldest entry dropped.
			/// </summary>
			private readonly LinkedList<IVoipCall> mHistoryList;
			private IVoipCall mCurrentCall;

			public CallList()
			{
				mHistoryList = new LinkedList<IVoipCall>();
			}

			/// <summary>
			/// return current call, even if it's ending
			/// </summary>
			/// <returns></returns>
			public IVoipCall GetCurrent()
			{
				// Read without the lock, so the result may be ending or already replaced.
				return mCurrentCall;
			}

			public void AddHistorical(IVoipCall call)
			{
				lock (this)
				{
					mHistoryList.AddFirst(call);
					if (mHistoryList.Count > MaxHistorySize)
					{
						mHistoryList.RemoveLast();
					}
				}
			}

			public void ClearIfCurrent(IVoipCall call)
			{
				lock (this)
				{
					if (call == mCurrentCall)
					{
						// The finished call moves into history so Find still resolves its OfferId;
						// passing a call that is not current does nothing.
						mHistoryList.AddFirst(mCurrentCall);
						if (mHistoryList.Count > MaxHistorySize)
						{
							mHistoryList.RemoveLast();
						}
						mCurrentCall = null;
					}
				}
			}

			public bool HasCurrent()
			{
				lock (this)
				{
					if (mCurrentCall != null)
					{
						if (mCurrentCall.CurrentState.IsActive())
						{
							return true;
						}
						// An inactive current call is retired to history here, so checking for a
						// call also frees the slot.
						ClearIfCurrent(mCurrentCall);
					}
					return false;
				}
			}

			public void SetCurrent(IVoipCall call)
			{
				lock (this)
				{
					mCurrentCall = call;
				}
			}

			public IVoipCall Find(string offerId)
			{
				lock (this)
				{
					if (mCurrentCall != null && mCurrentCall.OfferId == offerId)
					{
						return mCurrentCall;
					}
					// Null when neither the current call nor history has the id.
					return mHistoryList.Where(call => call.OfferId == offerId).FirstOrDefault();
				}
			}
		}

		private readonly IAuthenticationService mAuthService;
		private readonly IDirectoryService mDirService;
		private readonly IInstantMessagingService mImService;
		/// <summary>
		/// Own signal id ("e" plus the directory id), set in Init.
		/// </summary>
		private SignalId mMyId;
		private SignalEndpoint mEndpoint;
		private readonly CallList mCallList;

		public VoipService(IAuthenticationService authService, IDirectoryService dirService, IInstantMessagingService imService)
		{
			mCallList = new CallList();

			mAuthService = authService;
			mAuthService.StateChange += AuthService_HandleStateChange;

			mDirService = dirService;
			mDirService.StateChange += DirService_HandleStateChange;

			mImService = imService;
			mImService.StateChange += ImService_HandleStateChange;

			PlatformStuff.Telephony.StateChange += TelStuff_HandleStateChange;

			RegisterInterruptionHandlers();

			// Init may not succeed yet; the state-change handlers retry it.
			Init();
			SetServiceState();
		}

		#region events
		public event EventHandler<VoipCallReceivedEventArgs> CallReceived
		{
			add { mCallReceived += WeakEventHandler<VoipCallReceivedEventArgs>.Create(value, h => mCallReceived -= h); }
			remove { mCallReceived -= WeakEventHandler<VoipCallReceivedEventArgs>.EventFindWeakHandler(mCallReceived, value); }
		}
		private EventHandler<VoipCallReceivedEventArgs> mCallReceived = delegate { };
		#endregion

		#region service state logic
		private bool mIsInitialized = false;
		private void Init()
		{
			// Succeeds at most once and needs the directory past Uninitialized and IM online. It
			// subscribes for incoming signal messages and starts the connectivity check that
			// GetIceUri reads.
			if (!mIsInitialized && mDirService.CurrentState != DirectoryServiceState.Uninitialized && mImService.CurrentState == InstantMessagingServiceState.Online)
			{
				mMyId = new SignalId("e", mDirService.GetSelf().Id.ToString());
				mEndpoint = new SignalEndpoint(new SignalId("+", "+"), mMyId);
				mImService.Subscribe(mEndpoint, IMService_HandleNewMessage);
				VoipStatics.ConnectivityCheck.Run();
				mIsInitialized = true;
			}
		}

		private void Deinit()
		{
			// Every dependency handler is unhooked, so after this the service does not initialize
			// or become Active again.
			mAuthService.StateChange -= AuthService_HandleStateChange;
			mDirService.StateChange -= DirService_HandleStateChange;
			mImService.StateChange -= ImService_HandleStateChange;
			PlatformStuff.Telephony.StateChange -= TelStuff_HandleStateChange;
			UnregisterInterruptionHandlers();

			// hangup any calls
			IVoipCall call = GetCurrent();
			if (call != null && call.CurrentState.IsActive())
			{
				// Hangup() uses reason "ok".
				call.Hangup();
			}

			SetNewState(VoipServiceState.Inactive);
		}

		private void SetServiceState()
		{
			// Active needs all three conditions; telephony in any state but Idle, for example,
			// makes the service Inactive.
			if (
				mIsInitialized && 
				mImService.CurrentState == InstantMessagingServiceState.Online &&
				PlatformStuff.Telephony.CurrentState == TelephonyState.Idle)
			{
				SetNewState(VoipServiceState.Active);
			}
			else
			{
				SetNewState(VoipServiceState.Inactive);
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
			SetServiceState();
		}

		void ImService_HandleStateChange(object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
		{
			Init();
			SetServiceState();
			if (e.NewState == InstantMessagingServiceState.Online)
			{
				// Each return to Online re-runs the connectivity check, so later calls choose a
				// TURN transport from fresh results.
				VoipStatics.ConnectivityCheck.Run();
			}
		}

		void TelStuff_HandleStateChange(object sender, TelephonyStateChangeEventArgs e)
		{
			Init();
			SetServiceState();
		}
		#endregion

		#region call creation / management
		public IVoipCall GetCurrent()
		{
			return mCallList.GetCurrent();
		}

		public IVoipCall FindCall(string id)
		{
			return mCallList.Find(id);
		}

		public IVoipCall StartCall(int empId)
		{
			SignalId peerId = new SignalId("e", empId.ToString());

			OutgoingCall call;
			// Locking mCallList makes the check and SetCurrent atomic with other starts and
			// incoming offers; a second active call throws ActiveCallsExceededException.
			// StartMachine runs after the lock is released.
			lock (mCallList)
			{
				if (mCallList.HasCurrent())
				{
					throw new ActiveCallsExceededException();
				}

				SignalChannel signalChannel = new SignalChannel(mImService, mMyId, peerId, -1);
				call = OutgoingCall.Create(signalChannel, mDirService.GetSelf(), null, false);
				mCallList.SetCurrent(call);
				call.StateChanged += HandleStateChanged;
			}
			call.StartMachine();
			return call;
		}

		public IVoipCall StartGroupCall(int groupId)
		{
			// Same pattern as StartCall, with a group peer id.
			SignalId peerId = new SignalId("g", groupId.ToString());

			OutgoingCall call;
			lock (mCallList)
			{
				if (mCallList.HasCurrent())
				{
					throw new ActiveCallsExceededException();
				}

				SignalChannel signalChannel = new SignalChannel(mImService, mMyId, peerId, -1);
				call = OutgoingCall.Create(signalChannel, mDirService.GetSelf(), null, true);
				mCallList.SetCurrent(call);
				call.StateChanged += HandleStateChanged;
			}
			call.StartMachine();
			return call;
		}

		public IVoipCall StartIncomingGroupCall(int groupId, string confId)
		{
			SignalId peerId = new SignalId("g", groupId.ToString());

			IncomingGroupCall call;
			lock (mCallList)
			{
				if (mCallList.HasCurrent())
				{
					throw new ActiveCallsExceededException();
				}

				SignalChannel signalChannel = new SignalChannel(mImService, mMyId, peerId, -1);
				// Joins an existing conference identified by confId.
				call = IncomingGroupCall.Create(signalChannel, mDirService.GetSelf(), confId, true);
				mCallList.SetCurrent(call);
				call.StateChanged += HandleStateChanged;
			}
			call.StartMachine();
			return call;
		}

		private void HandleStateChanged(object sender, VoipCallStateChangedEventArgs e)
		{
			// An ended call is unhooked and moved into history, which frees the slot.
			if (e.NewState.IsEnded())
			{
				VoipCall call = sender as VoipCall;
				call.StateChanged -= HandleStateChanged;
				mCallList.ClearIfCurrent(call);
			}
		}

		void IMService_HandleNewMessage(object src, InstantMessagingEventArgs e)
		{
			SignalId remoteId, localId;
			// Messages are dropped when the topic fails to parse, the payload is not valid JSON,
			// or IsValid fails.
			if (!SignalEndpoint.Parse(e.Topic, out remoteId, out localId))
			{
				return;
			}

			SignalMessage msg;
			try
			{
				msg = JsonConvert.DeserializeObject<SignalMessage>(e.Message.Payload);
			}
			catch (Exception)
			{
				// invalid message
				return;
			}
			if (!msg.IsValid())
			{
				// invalid message
				return;
			}
			if (msg.Type != SignalMessage.MessageType.ack)
			{
				// most messages are treated like NFC and need to be acked.
				// the ack doesn't contain an offer id so we're not going to
				// dig out the signal channel for the particular call to send
				// it.  this implies the ack might arrive at the peer before
				// the offer.  we accept that.
				SignalChannel.SendMessage(mImService, mMyId, remoteId, msg.CreateAck());
			}

			// The lookup covers history too, so messages for a finished call still reach it.
			IVoipCall call = mCallList.Find(msg.OfferId);
			if (call != null)
			{
				// call already exists so page message dispatching to it
				VoipCall signalledCall = call as VoipCall;
				if (signalledCall != null)
				{
					signalledCall.SignalChannel.ReceiveMessage(msg);
				}
				return;
			}

			if (msg.Type != SignalMessage.MessageType.offer)
			{
				// no call instance and this isn't the start of a new call so we're done.
				return;
			}

			// start a new call.
			SignalChannel signalChannel = new SignalChannel(mImService, mMyId, remoteId, msg.SequenceNumber);
			IncomingCall newCall = null;
			lock (mCallList)
			{
				if (!mCallList.HasCurrent())
				{
					newCall = IncomingCall.Create(signalChannel, msg);
					mCallList.SetCurrent(newCall);
					newCall.StateChanged += HandleStateChanged;
				}
				else
				{
					// A second offer while busy is kept as an EndedBusy DummyCall, so its repeated
					// messages find this entry instead of starting a new call; a "busy" bye
					// follows.
					DummyCall dummyCall = DummyCall.Create(signalChannel, msg, VoipCallState.EndedBusy);
					mCallList.AddHistorical(dummyCall);
				}
			}
			if (newCall != null)
			{
				// this has to be done outside the lock to prevent a deadlock.  the callback will
				// call back into IVoipService to accept or reject the call.
				mCallReceived(this, new VoipCallReceivedEventArgs(newCall));
			}
			else
			{
				SignalChannel.SendMessage(mImService, mMyId, remoteId, new SignalMessage { OfferId = msg.OfferId, Type = SignalMessage.MessageType.bye, Reason = "busy" });
			}
		}
		#endregion

		#region interruptions
		private void RegisterInterruptionHandlers()
		{
		}

		private void UnregisterInterruptionHandlers()
		{
		}
		#endregion

		/// <summary>
		/// Forwards the interface event to the base class StateChange.
		/// </summary>
		event EventHandler<ClServiceStateChangeEventArgs<VoipServiceState>> IServiceBase<VoipServiceState>.StateChange
		{
			add { StateChange += value; }
			remove { StateChange -= value; }
		}
	}
}
