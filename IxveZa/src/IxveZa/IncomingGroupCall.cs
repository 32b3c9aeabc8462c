/*
 * Drives the answering side of a group call as a state machine. Once the user accepts, it builds a
 * local WebRTC offer and can wait for ICE gathering to finish (vanilla ICE). It then sends the
 * offer with the caller's details and conference id, applies the remote answer and candidates, and
 * waits for the ICE connection. Each Action callback runs on entering its state and either
 * advances with Continue or arms the shared mTimer, whose expiry disconnects. SDP and ICE-state
 * callbacks are reposted to VoipStatics.TaskFactory. Terminate or Error from any state leads to
 * Terminated, which stops the timer and calls Deinit.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Timers;
using Voip.Core;
using ClWebRTC;
using Settings = Voip.Core.Settings;
using Timer = System.Timers.Timer;

namespace IxveZa
{
	public class IncomingGroupCall : VoipCall
	{
		private readonly IncomingConfCallMachine mStateMachine;
		/// <summary>
		/// Conference id passed to Create, which may be null; it is sent in the offer message's
		/// ConfId.
		/// </summary>
		private string mConfId;
		/// <summary>
		/// When true, the offer waits until local ICE gathering completes or the ICE timer fires,
		/// so candidates travel with the offer.
		/// </summary>
		private bool mVanillaIce;
		/// <summary>
		/// Single slot for the timeout of whichever state is currently waiting; the next step
		/// disables and clears it before moving on.
		/// </summary>
		private Timer mTimer;
		private SessionDescription mOffer;
		private SessionDescription mAnswer;
		/// <summary>
		/// Set when gathering reports completion or the vanilla ICE timer fires;
		/// ActionAwaitVanillaIce and ActionSendLocalCandidates read it.
		/// </summary>
		private bool mIceCompleted;
		/// <summary>
		/// Set by Accept, possibly before Start, so ActionAwaitUserAccept can continue at once; it
		/// also picks Connecting over Incoming in GetExternalState.
		/// </summary>
		private bool mIsCallAccepted;
		/// <summary>
		/// Keeps the connected signal to the first connection, so reconnects through AwaitReconnect
		/// do not resend it.
		/// </summary>
		private bool mPrevConnected;

		public enum State
		{
			/// <summary>
			/// Declaration order matters: HandleLocalCandidates, HandleRemoteCandidates and Ring
			/// compare states with &lt; and &gt;, which follow this order and not the transition
			/// order, where AwaitUserAccept comes right after Init.
			/// </summary>
			Init, CreateOffer, SetOffer, AwaitVanillaIce, CompleteVanillaIce, AwaitUserAccept, SendOffer,
			SendLocalCandidates, AwaitAnswer, SetAnswer, ApplyRemoteCandidates, AwaitConnect, AwaitReconnect, Connected,
			Terminated
		};

		private class IncomingConfCallMachine : StateMachine<State>
		{
			internal IncomingConfCallMachine(Dictionary<State, Action<State>> actions)
				: base(State.Init, actions, sTransitions, sDefaultTransitions, VoipStatics.TaskFactory)
			{
			}

			/// <summary>
			/// A single chain driven by Continue, except Connected, whose GoBack returns to
			/// AwaitReconnect until Continue restores Connected; Terminated has no entry, so only
			/// the default transitions apply to it.
			/// </summary>
			private static readonly Dictionary<State, Transitions> sTransitions = new Dictionary<State, Transitions>
			{
				{ State.Init, new Transitions {
					{ Command.Start, State.AwaitUserAccept },
				}},
				{ State.AwaitUserAccept, new Transitions {
					{ Command.Continue, State.CreateOffer },
				}},
				{ State.CreateOffer, new Transitions {
					{ Command.Continue, State.SetOffer },
				}},
				{ State.SetOffer, new Transitions {
					{ Command.Continue, State.AwaitVanillaIce },
				}},
				{ State.AwaitVanillaIce, new Transitions {
					{ Command.Continue, State.CompleteVanillaIce },
				}},
				{ State.CompleteVanillaIce, new Transitions {
					{ Command.Continue, State.SendOffer },
				}},
				{ State.SendOffer, new Transitions {
					{ Command.Continue, State.SendLocalCandidates },
				}},
				{ State.SendLocalCandidates, new Transitions {
					{ Command.Continue, State.AwaitAnswer },
				}},
				{ State.AwaitAnswer, new Transitions {
					{ Command.Continue, State.SetAnswer },
				}},
				{ State.SetAnswer, new Transitions {
					{ Command.Continue, State.ApplyRemoteCandidates },
				}},
				{ State.ApplyRemoteCandidates, new Transitions {
					{ Command.Continue, State.AwaitConnect },
				}},
				{ State.AwaitConnect, new Transitions {
					{ Command.Continue, State.Connected },
				}},
				{ State.AwaitReconnect, new Transitions {
					{ Command.Continue, State.Connected },
				}},
				{ State.Connected, new Transitions {
					{ Command.GoBack, State.AwaitReconnect },
				}},
			};

			/// <summary>
			/// Applied in every state, so Disconnect, a bye signal or an error can end the call
			/// from any step.
			/// </summary>
			private static readonly Transitions sDefaultTransitions = new Transitions
			{
				{ Command.Terminate, State.Terminated },
				{ Command.Error, State.Terminated },
			};
		}

		private IncomingGroupCall(SignalChannel signalChannel, ClEmployee caller, string confId, bool vanillaIce)
			: base(signalChannel, GenerateSessionId())
		{
			CallerInfo = caller;
			mConfId = confId;
			mVanillaIce = vanillaIce;

			var actions = new Dictionary<State, Action<State>>
			{
				{ State.CreateOffer, ActionCreateOffer },
				{ State.SetOffer, ActionSetOffer },
				{ State.AwaitVanillaIce, ActionAwaitVanillaIce },
				{ State.CompleteVanillaIce, ActionCompleteVanillaIce },
				{ State.AwaitUserAccept, ActionAwaitUserAccept },
				{ State.SendOffer, ActionSendOffer },
				{ State.SendLocalCandidates, ActionSendLocalCandidates },
				{ State.AwaitAnswer, ActionAwaitAnswer },
				{ State.SetAnswer, ActionSetAnswer },
				{ State.ApplyRemoteCandidates, ActionApplyRemoteCandidates },
				{ State.AwaitConnect, ActionAwaitConnect },
				{ State.AwaitReconnect, ActionAwaitReconnect },
				{ State.Connected, ActionConnected },
				{ State.Terminated, ActionTerminate },
			};
			mStateMachine = new IncomingConfCallMachine(actions);
			mStateMachine.StateChanged += NotifyStateChanged;
		}

		public static IncomingGroupCall Create(SignalChannel signalChannel, ClEmployee caller, string confId=null,
			bool vanillaIce=false)
		{
			return new IncomingGroupCall(signalChannel, caller, confId, vanillaIce);
		}

		protected override VoipCallState GetExternalState()
		{
			// mStateMachine is null until the constructor assigns it; a call before that reports
			// Init.
			switch (mStateMachine == null ? State.Init : mStateMachine.CurrentState)
			{
				case State.Init:
				case State.CreateOffer:
				case State.SetOffer:
				case State.AwaitVanillaIce:
				case State.CompleteVanillaIce:
				case State.AwaitUserAccept:
				case State.SendOffer:
				case State.SendLocalCandidates:
				case State.AwaitAnswer:
				case State.SetAnswer:
				case State.ApplyRemoteCandidates:
				case State.AwaitConnect:
					return mIsCallAccepted ? VoipCallState.Connecting : VoipCallState.Incoming;
				case State.AwaitReconnect:
				case State.Connected:
					return VoipCallState.Incall;
				case State.Terminated:
					// Disconnect and HandleByeSignal set TerminateInfo before Terminate, so it is
					// available by the time this state is reached.
					return TerminateInfo.MapToState();
				default:
					throw new Exception("Unknown state");
			}
		}

		internal override void StartMachine()
		{
			mStateMachine.MoveNext(Command.Start, State.Init);
		}

		#region Action Callbacks

		private void ActionCreateOffer(State state)
		{
			Connection.AddStream();
			Connection.CreateOffer(CreateSdpObserverProxy, GenerateSdpConstraints());
		}

		private void ActionSetOffer(State state)
		{
			Connection.SetLocalDescription(SetSdpObserverProxy, mOffer.Typ, mOffer.Description);
		}

		private void ActionAwaitVanillaIce(State state)
		{
			// Example: if gathering completes while still in SetOffer, mIceCompleted is already
			// true on entry here, so the machine continues at once without arming a timer.
			if (!mVanillaIce || mIceCompleted)
			{
				mStateMachine.MoveNext(Command.Continue, state);
			}
			else
			{
				mTimer = new Timer {Interval = IceTimeout_ms, AutoReset = false, Enabled = true};
				// System.Timers raises Elapsed on a pool thread; the lambda reposts to the task
				// factory so the flag and move run there.
				mTimer.Elapsed += (sender, e) => VoipStatics.TaskFactory.StartNew(() =>
				{
					mIceCompleted = true;
					mStateMachine.MoveNext(Command.Continue, state);
				});
			}
		}

		private void ActionCompleteVanillaIce(State state)
		{
			if (mTimer != null)
			{
				mTimer.Enabled = false;
				mTimer = null;
			}
			mStateMachine.MoveNext(Command.Continue, state);
		}

		private void ActionAwaitUserAccept(State state)
		{
			if (mIsCallAccepted)
			{
				mStateMachine.MoveNext(Command.Continue, state);
			}
			else
			{
				// If nobody accepts before AnswerTimeout_ms, the call is ended locally with reason
				// "ok".
				mTimer = new Timer { Interval = AnswerTimeout_ms, AutoReset = false, Enabled = true };
				mTimer.Elapsed += (sender, e) => Disconnect("ok");
			}
		}

		private void ActionSendOffer(State state)
		{
			try
			{
				// The offer carries the caller's name and email as peer info for the remote side.
				var peerInfo = new PeerInfo
				{
					FirstName = CallerInfo.FirstName,
					LastName = CallerInfo.LastName,
					EmailAddress = CallerInfo.EmailAddress
				};

				SendSignal(new SignalMessage
				{
					Type = SignalMessage.MessageTypeFromString(mOffer.Typ),
					PeerInfo = peerInfo,
					ConfId = mConfId,
					Sdp = mOffer.Description,
					Candidates = TakeLocalCandidates()
				});
			}
			catch (Exception)
			{
				Disconnect("internal-error");
				// Returning skips the Continue, so a failed send does not move the machine past
				// SendOffer.
				return;
			}
			mStateMachine.MoveNext(Command.Continue, state);
		}

		private void ActionSendLocalCandidates(State state)
		{
			// Under vanilla ICE, completion may have come before the offer was sent; calling with
			// isComplete true sends any candidates still held.
			if (mIceCompleted)
			{
				HandleLocalCandidates(isComplete: true);
			}
			mStateMachine.MoveNext(Command.Continue, state);
		}

		private void ActionAwaitAnswer(State state)
		{
			// Armed until HandleAnswerSignal supplies an answer; expiry ends the call with reason
			// "ok".
			mTimer = new Timer { Interval = AnswerTimeout_ms, AutoReset = false, Enabled = true };
			mTimer.Elapsed += (sender, e) => Disconnect("ok");
		}

		private void ActionSetAnswer(State state)
		{
			if (mTimer != null)
			{
				mTimer.Enabled = false;
				mTimer = null;
			}
			// Completion arrives through OnSetSdpSuccess or OnSetSdpFailure, which advance or
			// disconnect from SetAnswer.
			Connection.SetRemoteDescription(SetSdpObserverProxy, mAnswer.Typ, mAnswer.Description);
		}

		private void ActionApplyRemoteCandidates(State state)
		{
			// Flushes remote candidates that arrived earlier and were held, since
			// HandleRemoteCandidates adds none before this state.
			HandleRemoteCandidates();
			mStateMachine.MoveNext(Command.Continue, state);
		}

		private void ActionAwaitConnect(State state)
		{
			// The ICE connection may already be up by the time this state is entered; otherwise
			// OnIceConnectionChange continues from AwaitConnect.
			if (IsConnected)
			{
				mStateMachine.MoveNext(Command.Continue, state);
			}
			else
			{
				mTimer = new Timer { Interval = ConnectTimeout_ms, AutoReset = false, Enabled = true };
				mTimer.Elapsed += (sender, e) => Disconnect("connection-error");
			}
		}

		private void ActionAwaitReconnect(State state)
		{
			// Entered from Connected on an ICE disconnect; if the link is not restored within
			// ReconnectTimeout_ms, the call ends with "bad-quality".
			mTimer = new Timer { Interval = ReconnectTimeout_ms, AutoReset = false, Enabled = true };
			mTimer.Elapsed += (sender, e) => Disconnect("bad-quality");
		}

		private void ActionConnected(State state)
		{
			if (mTimer != null)
			{
				mTimer.Enabled = false;
				mTimer = null;
			}
			if (!mPrevConnected)
			{
				try
				{
					// A failed send is ignored here, so the call stays connected.
					SendSignal(new SignalMessage { Type = SignalMessage.MessageType.connected });
				}
				catch (Exception)
				{
				}
				mPrevConnected = true;
			}
		}

		private void ActionTerminate(State state)
		{
			if (mTimer != null)
			{
				mTimer.Enabled = false;
				mTimer = null;
			}
			Deinit();
		}

		#endregion

		#region Public API

		public override void Ring()
		{
			VoipStatics.TaskFactory.StartNewSync(() =>
			{
				// Returns early once the state is SendOffer or any later-declared state, including
				// Terminated, so audio is not started for a call already past the offer.
				if (mStateMachine.CurrentState > State.AwaitUserAccept) return;
				try
				{
					PlatformStuff.Audio.StartSession(AudioStartMode.Incoming);
				}
				catch (Exception)
				{
					// Ends the call before throwing, so the caller sees both the exception and a
					// terminated call.
					Disconnect("busy");
					throw new AudioBusyException();
				}
				PlatformStuff.Audio.AudioInterrupted += AudioStuff_HandleAudioInterrupted;
			});
		}

		public override void Accept()
		{
			VoipStatics.TaskFactory.StartNewSync(() =>
			{
				// Set before the state check, so an Accept that arrives before Start is honoured
				// when AwaitUserAccept is entered.
				mIsCallAccepted = true;
				switch (mStateMachine.CurrentState)
				{
					case State.AwaitUserAccept:
						if (mTimer != null)
						{
							mTimer.Enabled = false;
							mTimer = null;
						}
						mStateMachine.MoveNext(Command.Continue, State.AwaitUserAccept);
						break;
				}
			});
		}

		protected override void Disconnect(string reason)
		{
			TerminateInfo = new CallTerminateInfo(isFromLocal: true, reason: reason);
			mStateMachine.MoveNext(Command.Terminate);
		}

		#endregion

		#region Internal implementation

		protected override void HandleLocalCandidates(bool isComplete)
		{
			if (mStateMachine.CurrentState == State.Terminated) return;

			if (isComplete) mIceCompleted = true;

			// Under vanilla ICE, up to and including SendOffer in declaration order, candidates
			// are not sent on their own; without vanilla ICE, neither branch runs in those states,
			// and the candidates wait for TakeLocalCandidates in ActionSendOffer.
			if (mVanillaIce && mStateMachine.CurrentState <= State.SendOffer)
			{
				if (mIceCompleted)
				{
					// Continue is tied to AwaitVanillaIce, so completion in an earlier state only
					// sets the flag, and ActionAwaitVanillaIce then continues on entry.
					mStateMachine.MoveNext(Command.Continue, State.AwaitVanillaIce);
				}
				else if (mTimer != null)
				{
					// Until the offer is sent, each new local candidate before completion pushes
					// the vanilla ICE wait back to a full 5 seconds, so gathering ends 5 seconds
					// after the last candidate or on completion, whichever is first; before
					// AwaitVanillaIce there is no timer to push yet.
					mTimer.Interval = IceTimeout_ms;
				}
			}
			else if (mStateMachine.CurrentState > State.SendOffer)
			{
				// After the offer, candidates are trickled as transport messages; an empty take
				// sends nothing.
				var candidates = TakeLocalCandidates();
				if (candidates.Count > 0)
				{
					try
					{
						SendSignal(new SignalMessage { Type = SignalMessage.MessageType.transport, Candidates = candidates });
					}
					catch (Exception)
					{
						Disconnect("internal-error");
					}
				}
			}
		}

		protected override void HandleRemoteCandidates()
		{
			if (mStateMachine.CurrentState == State.Terminated) return;

			// Holds candidates until the answer is set; states from ApplyRemoteCandidates on,
			// excluding Terminated, add them directly.
			if (mStateMachine.CurrentState >= State.ApplyRemoteCandidates)
			{
				var candidates = TakeRemoteCandidates();
				foreach (var candidate in candidates)
				{
					Connection.AddIceCandidate(candidate.Mid, candidate.Label, candidate.Sdp);
				}
			}
		}

		protected override void HandleOfferSignal(SignalMessage msg)
		{
		}

		protected override void HandleAnswerSignal(SignalMessage msg)
		{
			// Only the first answer's AnswerId is kept.
			if (AnswerId == null) AnswerId = msg.AnswerId;
			mAnswer = new SessionDescription(typ: msg.Type.ToString(), description: Settings.FilterInboundSdp(msg.Sdp));
			// Continue is tied to AwaitAnswer.
			mStateMachine.MoveNext(Command.Continue, State.AwaitAnswer);
		}

		protected override void HandleRingingSignal(SignalMessage msg)
		{
		}

		protected override void HandleByeSignal(SignalMessage msg)
		{
			TerminateInfo = new CallTerminateInfo(isFromLocal: false, reason: msg.Reason);
			mStateMachine.MoveNext(Command.Terminate);
		}

		protected override void OnCreateSdpSuccess(string typ, string sdp)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				// Late WebRTC callbacks after termination are dropped.
				if (mStateMachine.CurrentState == State.Terminated) return;

				base.OnCreateSdpSuccess(typ, sdp);
				// An offer is stored only while creating one; a success in any other state only
				// reaches the base handler.
				switch (mStateMachine.CurrentState)
				{
					case State.CreateOffer:
						mOffer = new SessionDescription(typ: typ,
							description: Settings.FilterOutboundSdp(sdp));
						mStateMachine.MoveNext(Command.Continue, State.CreateOffer);
						break;
				}
			});
		}

		protected override void OnCreateSdpFailure(string error)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				if (mStateMachine.CurrentState == State.Terminated) return;

				base.OnCreateSdpFailure(error);
				switch (mStateMachine.CurrentState)
				{
					case State.CreateOffer:
						Disconnect("internal-error");
						break;
				}
			});
		}

		protected override void OnSetSdpSuccess()
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				if (mStateMachine.CurrentState == State.Terminated) return;

				base.OnSetSdpSuccess();
				// Both SetOffer and SetAnswer use SetSdpObserverProxy, so this one success
				// advances whichever of the two is current.
				mStateMachine.MoveNext(Command.Continue, State.SetAnswer, State.SetOffer);
			});
		}

		protected override void OnSetSdpFailure(string error)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				if (mStateMachine.CurrentState == State.Terminated) return;

				base.OnSetSdpFailure(error);
				switch (mStateMachine.CurrentState)
				{
					case State.SetAnswer:
					case State.SetOffer:
						Disconnect("internal-error");
						break;
				}
			});
		}

		protected override void OnIceConnectionChange(ClWebRTC.ClIceConnectionState newState)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				if (mStateMachine.CurrentState == State.Terminated) return;

				base.OnIceConnectionChange(newState);
				if (newState == ClWebRTC.ClIceConnectionState.kIceConnectionConnected)
				{
					// One event covers both the first connection and recovery after a drop.
					mStateMachine.MoveNext(Command.Continue, State.AwaitConnect, State.AwaitReconnect);
				}
				else if (newState == ClWebRTC.ClIceConnectionState.kIceConnectionFailed)
				{
					Disconnect("connection-error");
				}
				else if (newState == ClWebRTC.ClIceConnectionState.kIceConnectionDisconnected)
				{
					// Only a drop from Connected starts the reconnect wait; a disconnect during
					// setup is left to the connect timer.
					mStateMachine.MoveNext(Command.GoBack, State.Connected);
				}
			});
		}

		#endregion
	}
}
