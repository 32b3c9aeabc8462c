/*
 * Drives the callee side of a WebRTC call through a fixed sequence of states: ring the caller,
 * wait for the user to accept, apply the remote offer, create and apply an answer, send it,
 * exchange ICE candidates, then wait for the connection. Ring starts the machine. Each state's
 * action either advances at once with Continue or waits for Accept, a peer-connection callback or
 * a one-shot timer. Peer-connection callbacks are reposted onto VoipStatics.TaskFactory, ignored
 * once Terminated, and name the states they expect when they advance the machine. Terminate and
 * Error lead to Terminated from every state, and mTimer is the one timer shared by all waiting
 * states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using IxveZa;
using ClWebRTC;
using Voip.Core;

namespace IxveZa
{
    public class IncomingCall : VoipCall
    {
        /// <summary>
        /// Declaration order matters: HandleLocalCandidates and HandleRemoteCandidates compare
        /// states with &lt; and &lt;=, so inserting or moving a member changes when candidates are
        /// sent or applied.
        /// </summary>
        public enum State
        {
            // Initial
            Init,
            SendRinging,
            AwaitUserAccept,
            SetOffer,
            // Set by setRemoteDescription

            CreateAnswer,
            // Set by createAnswerSucceeded
            SetAnswer,
            // Set by setLocalDescriptionSucceeded

            // Send the answer!
            SendAnswer,

            // Local and remote ICE candidates.
            SendLocalCandidates,
            ApplyRemoteCandidates,

            // Await either to connecting (ICE flow to media flow) or failure
            AwaitConnect,

            // Got temporarily disconnected, awaiting reconnect-or-finish
            AwaitReconnect,

            Connected,

            Terminated,
        }

        /// <summary>
        /// Binds the transition tables below to the State enum, starting in Init and running on
        /// VoipStatics.TaskFactory.
        /// </summary>
        private class IncomingCallMachine : StateMachine<State> {
            internal IncomingCallMachine(Dictionary<State, Action<State>> actions)
                :base(State.Init, actions, sTransitions, sDefaultTransitions, VoipStatics.TaskFactory)
            {
            }

            /// <summary>
            /// Every listed state has one forward move on Continue, except Connected, whose only
            /// move is GoBack to AwaitReconnect; AwaitReconnect returns to Connected on Continue.
            /// Terminated has no entry, so only the default transitions apply there.
            /// </summary>
            static readonly Dictionary<State, Transitions> sTransitions = new Dictionary<State, Transitions>
            {
                {State.Init, new Transitions {{Command.Start, State.SendRinging}}},
                {State.SendRinging, new Transitions {{Command.Continue, State.AwaitUserAccept}}},
                {State.AwaitUserAccept, new Transitions {{Command.Continue, State.SetOffer}}},
                {State.SetOffer, new Transitions {{Command.Continue, State.CreateAnswer}}},
                {State.CreateAnswer, new Transitions {{Command.Continue, State.SetAnswer}}},
                {State.SetAnswer, new Transitions {{Command.Continue, State.SendAnswer}}},
                {State.SendAnswer, new Transitions {{Command.Continue, State.SendLocalCandidates}}},
                {State.SendLocalCandidates, new Transitions {{Command.Continue, State.ApplyRemoteCandidates}}},
                {State.ApplyRemoteCandidates, new Transitions {{Command.Continue, State.AwaitConnect}}},
                {State.AwaitConnect, new Transitions {{Command.Continue, State.Connected}}},
                {State.AwaitReconnect, new Transitions {{Command.Continue, State.Connected}}},
                {State.Connected, new Transitions {{Command.GoBack, State.AwaitReconnect}}},
            };

            /// <summary>
            /// Terminate and Error are accepted from any state and both end in Terminated.
            /// </summary>
            static readonly Transitions sDefaultTransitions = new Transitions
            {
                {Command.Terminate, State.Terminated},
                {Command.Error, State.Terminated}
            };
        }

        readonly IncomingCallMachine mStateMachine;
        
        /// <summary>
        /// One-shot timer for whichever wait is current (user accept, connect or reconnect);
        /// replaced on each wait and disabled by Accept, Connected and termination.
        /// </summary>
        Timer mTimer;

        /// <summary>
        /// Remote offer, already passed through Settings.FilterInboundSdp in the constructor;
        /// mAnswer is set in OnCreateSdpSuccess and read by ActionSetAnswer and ActionSendAnswer.
        /// </summary>
        SessionDescription mOffer;
        SessionDescription mAnswer;

        /// <summary>
        /// Set once local ICE gathering reports completion; lets ActionSendLocalCandidates flush
        /// candidates that were held back before the answer went out.
        /// </summary>
        bool mIceCompleted;
        /// <summary>
        /// Set by Accept, possibly before the machine reaches AwaitUserAccept; it also switches the
        /// external state from Incoming to Connecting.
        /// </summary>
        bool mIsOfferAccepted;

        /// <summary>
        /// Private, so callers go through Create. Caller details are filled in only when the
        /// message carries PeerInfo, and the state-to-action map is handed to the machine before
        /// StateChanged is hooked up.
        /// </summary>
        IncomingCall(SignalChannel signalChannel, SignalMessage msg)
            :base(signalChannel, msg.OfferId)
        {
            if (msg.PeerInfo != null)
            {
                CallerInfo = new ClEmployee 
                {
                    Id = PeerId,
                    FirstName = msg.PeerInfo.FirstName,
                    LastName = msg.PeerInfo.LastName,
                    EmailAddress = msg.PeerInfo.EmailAddress,
                };
            }
            AnswerId = GenerateSessionId();

            var actions = new Dictionary<State, Action<State>>
            {
                {State.SendRinging, state => ActionSendRinging(state)},
                {State.AwaitUserAccept, state => ActionAwaitUserAccept(state)},
                {State.SetOffer, state => ActionSetOffer(state)},
                {State.CreateAnswer, state => ActionCreateAnswer(state)},
                {State.SetAnswer, state => ActionSetAnswer(state)},
                {State.SendAnswer, state => ActionSendAnswer(state)},
                {State.SendLocalCandidates, state => ActionSendLocalCandidates(state)},
                {State.ApplyRemoteCandidates, state => ActionApplyRemoteCandidates(state)},
                {State.AwaitConnect, state => ActionAwaitConnect(state)},
                {State.AwaitReconnect, state => ActionAwaitReconnect(state)},
                {State.Connected, state => ActionConnected(state)},
                {State.Terminated, state => ActionTerminate(state)},
            };
            mStateMachine = new IncomingCallMachine(actions);
            mStateMachine.StateChanged += NotifyStateChanged;
                
            mOffer = new SessionDescription(msg.Type.ToString(), Settings.FilterInboundSdp(msg.Sdp));
        }

        public static IncomingCall Create(SignalChannel signalChannel, SignalMessage msg)
        {
            return new IncomingCall(signalChannel, msg);
        }

        #region local methods

        protected override VoipCallState GetExternalState()
        {
            // A null machine reads as Init.
            var state = mStateMachine == null ? State.Init : mStateMachine.CurrentState;
        
            // Every state before the call connects reports Incoming until Accept sets
            // mIsOfferAccepted, then Connecting; AwaitReconnect still reports Incall.
            switch (state)
            {
                case State.Init:
                case State.SendRinging:
                case State.AwaitUserAccept:
                case State.SetOffer:
                case State.CreateAnswer:
                case State.SetAnswer:
                case State.SendAnswer:
                case State.SendLocalCandidates:
                case State.ApplyRemoteCandidates:
                case State.AwaitConnect:
                    return mIsOfferAccepted ? VoipCallState.Connecting : VoipCallState.Incoming;

                case State.AwaitReconnect:
                case State.Connected:
                    return VoipCallState.Incall;

                case State.Terminated:
                    return TerminateInfo.MapToState();
            
            }
            // Reached only if a State member is added without a case above.
            throw new Exception("Unknown state");
        }

        #endregion

        #region internal methods

        /// <summary>
        /// Fires Start from Init, which leads to SendRinging; Ring calls it once the audio session
        /// has started.
        /// </summary>
        internal override void StartMachine()
        {
            mStateMachine.MoveNext(Command.Start, State.Init);
        }

        void ActionSendRinging(State state)
        {
            SendSignal(new SignalMessage { Type = SignalMessage.MessageType.ringing });
            mStateMachine.MoveNext(Command.Continue, state);
        }

        /// <summary>
        /// If Accept already ran, advances straight to SetOffer; otherwise waits, and an unanswered
        /// call is disconnected with reason ok after AnswerTimeout_ms. Accept stops this timer
        /// before advancing.
        /// </summary>
        void ActionAwaitUserAccept(State state)
        {
            if (mIsOfferAccepted)
                mStateMachine.MoveNext(Command.Continue, state);
            else
            {
                // AutoReset false with Enabled true makes the timer fire once; no
                // SynchronizingObject is set, so Elapsed runs on a thread-pool thread rather than
                // on VoipStatics.TaskFactory.
                mTimer = new Timer { Interval = AnswerTimeout_ms, AutoReset = false, Enabled = true };
                mTimer.Elapsed += (sender, e) => Disconnect("ok");
            }
        }

        /// <summary>
        /// Does not advance itself; OnSetSdpSuccess moves on from SetOffer once the peer connection
        /// has applied the offer.
        /// </summary>
        void ActionSetOffer(State state)
        {
            Connection.SetRemoteDescription(SetSdpObserverProxy, mOffer.Typ, mOffer.Description);
        }

        /// <summary>
        /// Waits for OnCreateSdpSuccess, which stores the answer and advances, or
        /// OnCreateSdpFailure, which disconnects.
        /// </summary>
        void ActionCreateAnswer(State state)
        {
            Connection.CreateAnswer(CreateSdpObserverProxy, GenerateSdpConstraints());
        }

        /// <summary>
        /// Uses the same set observer as ActionSetOffer, so OnSetSdpSuccess also advances from
        /// SetAnswer.
        /// </summary>
        void ActionSetAnswer(State state)
        {
            Connection.SetLocalDescription(SetSdpObserverProxy, mAnswer.Typ, mAnswer.Description);
        }

        /// <summary>
        /// The answer bundles the local candidates gathered so far; later ones go out as separate
        /// transport messages from HandleLocalCandidates. A send failure disconnects with
        /// internal-error and the machine does not advance.
        /// </summary>
        void ActionSendAnswer(State state)
        {
            try
            {
                SendSignal(new SignalMessage {Type = SignalMessage.MessageTypeFromString(mAnswer.Typ), Sdp = mAnswer.Description, Candidates = TakeLocalCandidates()});
            }
            catch (Exception ex)
            {
                Disconnect("internal-error");
                return;
            }
            mStateMachine.MoveNext(Command.Continue, state);
        }

        /// <summary>
        /// HandleLocalCandidates returns early while the state is at or before SendAnswer, so if
        /// gathering finished in that time the leftovers are sent here; if it has not finished,
        /// later calls deliver the rest.
        /// </summary>
        void ActionSendLocalCandidates(State state)
        {
            if (mIceCompleted)
                HandleLocalCandidates(false);
            mStateMachine.MoveNext(Command.Continue, state);
        }

        /// <summary>
        /// Remote candidates held back before SetAnswer are applied here at the latest.
        /// </summary>
        void ActionApplyRemoteCandidates(State state)
        {
            HandleRemoteCandidates();
            mStateMachine.MoveNext(Command.Continue, state);
        }

        /// <summary>
        /// Continues at once if the connection is already up; otherwise OnIceConnectionChange
        /// advances on Connected, and after ConnectTimeout_ms the call ends with connection-error.
        /// </summary>
        void ActionAwaitConnect(State state)
        {
            if (IsConnected)
                mStateMachine.MoveNext(Command.Continue, state);
            else
            {
                mTimer = new Timer { Interval = ConnectTimeout_ms, AutoReset = false, Enabled = true };
                mTimer.Elapsed += (sender, e) => Disconnect("connection-error");
            }
        }

        /// <summary>
        /// Entered from Connected on ICE disconnect; an ICE Connected event returns to Connected,
        /// otherwise after ReconnectTimeout_ms the call ends with bad-quality.
        /// </summary>
        void ActionAwaitReconnect(State state)
        {
            mTimer = new Timer { Interval = ReconnectTimeout_ms, AutoReset = false, Enabled = true };
            mTimer.Elapsed += (sender, e) => Disconnect("bad-quality");
        }

        /// <summary>
        /// Cancels the connect or reconnect timer so it cannot end a call that is now up.
        /// </summary>
        void ActionConnected(State state)
        {
            if (mTimer != null)
            {
                mTimer.Enabled = false;
                mTimer = null;
            }
        }

        /// <summary>
        /// Stops any pending timer so it does not fire after teardown, then runs Deinit.
        /// </summary>
        void ActionTerminate(State state)
        {
            if (mTimer != null)
            {
                mTimer.Enabled = false;
                mTimer = null;
            }
            Deinit();
        }



        #endregion


        #region Events from CommBroker



        /// <summary>
        /// Only acts in Init, so repeated calls are ignored. If the audio session cannot start, the
        /// call is terminated with busy and AudioBusyException is thrown from the queued work;
        /// otherwise the audio-interruption handler is attached before the machine starts.
        /// </summary>
        public override void Ring()
        {
            VoipStatics.TaskFactory.StartNewSync(() =>
            {
                if (mStateMachine.CurrentState != State.Init)
                    return;

                try
                {
                    PlatformStuff.Audio.StartSession(AudioStartMode.Incoming);
                }
                catch (Exception ex)
                {
                    Disconnect("busy");
                    throw new AudioBusyException();
                }
                PlatformStuff.Audio.AudioInterrupted += AudioStuff_HandleAudioInterrupted;
                StartMachine();

            });
        }

        /// <summary>
        /// Records acceptance first so that, if the machine has not reached AwaitUserAccept yet,
        /// ActionAwaitUserAccept sees the flag and continues by itself. When it is already waiting,
        /// its timer is cancelled and the machine is advanced here. In later states the call only
        /// sets the flag.
        /// </summary>
        public override void Accept()
        {
            VoipStatics.TaskFactory.StartNewSync(() =>
            {
                mIsOfferAccepted = true;
                // Only proceed if we're awating remote description, runnning the full chain.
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
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Records the reason with the flag true (HandleByeSignal uses false) before Terminate, so
        /// GetExternalState can map it once Terminated.
        /// </summary>
        protected override void Disconnect(string reason)
        {
            TerminateInfo = new CallTerminateInfo(true, reason);
            mStateMachine.MoveNext(Command.Terminate);
        }

        #endregion
        #region Internal signaling


        /// <summary>
        /// Records completion even while sending is held back, so ActionSendLocalCandidates can
        /// flush later. Nothing is sent while the state is at or before SendAnswer, because those
        /// candidates travel inside the answer. A send failure disconnects with internal-error.
        /// </summary>
        protected override void HandleLocalCandidates(bool isComplete)
        {
            if (isComplete)
                mIceCompleted = true;
            
            // Only proceed once the answer has been sent.
            if (mStateMachine.CurrentState <= State.SendAnswer) 
                return;

            var candidates = TakeLocalCandidates();
            // An empty batch sends no message.
            if (candidates.Count > 0)
            {
                try
                {
                    SendSignal(new SignalMessage{Type = SignalMessage.MessageType.transport, Candidates = candidates});
                }
                catch (Exception ex)
                {
                    Disconnect("internal-error");
                    return;
                }
            }
        }

        protected override void HandleRemoteCandidates()
        {
            // Only proceed if we've got remote description set
            if (mStateMachine.CurrentState < State.SetAnswer)
                return;

            foreach (var c in TakeRemoteCandidates())
                Connection.AddIceCandidate(c.Mid, c.Label, c.Sdp);
        }

        
        /// <summary>
        /// Offer, answer and ringing signals are ignored by an incoming call.
        /// </summary>
        protected override void HandleOfferSignal(SignalMessage msg)
        {
        }

        protected override void HandleAnswerSignal(SignalMessage msg)
        {
        }

        protected override void HandleRingingSignal(SignalMessage msg)
        {
        }

        /// <summary>
        /// The peer ended the call; its reason is recorded with the flag false before Terminate.
        /// </summary>
        protected override void HandleByeSignal(SignalMessage msg)
        {
            TerminateInfo = new CallTerminateInfo(false, msg.Reason);
            mStateMachine.MoveNext(Command.Terminate);
        }

        /// <summary>
        /// Like the other peer-connection callbacks, reposts its work onto VoipStatics.TaskFactory
        /// and drops it once Terminated. Only in CreateAnswer is the SDP taken as the answer, after
        /// the outbound filter.
        /// </summary>
        protected override void OnCreateSdpSuccess(string typ, string sdp)
        {
            VoipStatics.TaskFactory.StartNew(() =>
            {
                if (mStateMachine.CurrentState == State.Terminated)
                    return;
            
                base.OnCreateSdpSuccess(typ, sdp);

                switch (mStateMachine.CurrentState)
                {
                    case State.CreateAnswer:
                        mAnswer = new SessionDescription(typ, Settings.FilterOutboundSdp(sdp));
                        mStateMachine.MoveNext(Command.Continue, State.CreateAnswer);
                        break;
                    default:
                        break;
                }
            });
        }

        /// <summary>
        /// Failure to create the answer ends the call with internal-error; in other states the
        /// failure only reaches the base class.
        /// </summary>
        protected override void OnCreateSdpFailure(string error)
        {
            VoipStatics.TaskFactory.StartNew(() =>
            {
                if (mStateMachine.CurrentState == State.Terminated)
                    return;
            
                base.OnCreateSdpFailure(error);

                switch (mStateMachine.CurrentState)
                {
                    case State.CreateAnswer:
                        Disconnect("internal-error");
                        break;
                    default:
                        break;
                }
            });
        }

        protected override void OnSetSdpSuccess()
        {
            VoipStatics.TaskFactory.StartNew(() =>
            {
                if (mStateMachine.CurrentState == State.Terminated)
                    return;

                base.OnSetSdpSuccess();

                // One callback serves both the remote offer and the local answer, so the move
                // names both states: from SetOffer it leads to CreateAnswer, from SetAnswer to
                // SendAnswer.
                mStateMachine.MoveNext(Command.Continue, State.SetOffer, State.SetAnswer);
            });
        }

        /// <summary>
        /// Only failures while setting the offer or the answer end the call.
        /// </summary>
        protected override void OnSetSdpFailure(string error)
        {
            VoipStatics.TaskFactory.StartNew(() =>
            {
                if (mStateMachine.CurrentState == State.Terminated)
                    return;

                base.OnSetSdpFailure(error);
                
                switch (mStateMachine.CurrentState)
                {
                    case State.SetOffer:
                    case State.SetAnswer:
                        Disconnect("internal-error");
                        break;
                }
            });
        }


        protected override void OnAddStream()
        {
            VoipStatics.TaskFactory.StartNew(() =>
            {
                if (mStateMachine.CurrentState == State.Terminated)
                    return;

                base.OnAddStream();
                Connection.AddStream();
            });
        }


        /// <summary>
        /// Connected advances from AwaitConnect (first connection) or AwaitReconnect (recovery);
        /// Failed ends the call with connection-error; Disconnected goes back from Connected to
        /// AwaitReconnect, which starts the reconnect timer. Other ICE states only reach the base
        /// class.
        /// </summary>
        protected override void OnIceConnectionChange(ClIceConnectionState newState)
        {
            VoipStatics.TaskFactory.StartNew(() =>
            {
                if (mStateMachine.CurrentState == State.Terminated)
                    return;

                base.OnIceConnectionChange(newState);

                if (newState == ClIceConnectionState.kIceConnectionConnected)
                {
                    mStateMachine.MoveNext(Command.Continue, State.AwaitConnect, State.AwaitReconnect);
                }
                else if (newState == ClIceConnectionState.kIceConnectionFailed)
                {
                    Disconnect("connection-error");
                }
                else if (newState == ClIceConnectionState.kIceConnectionDisconnected)
                {
                    mStateMachine.MoveNext(Command.GoBack, State.Connected);
                }
            });
        }

        #endregion
    }
}
