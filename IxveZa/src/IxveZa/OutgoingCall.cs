/*
 * Runs the caller side of a call as a fixed chain of states. It creates and sets a local offer,
 * optionally waits for ICE gathering to finish, and sends the offer with its candidates over the
 * signal channel. It then waits for an answer, applies it and the remote candidates, and waits for
 * the ICE connection. Each state's action either issues Continue itself or waits for an
 * asynchronous SDP callback, signal, ICE change or timer to do so. Callbacks are re-posted onto
 * VoipStatics.TaskFactory and do nothing once Terminated. One shared mTimer serves the waiting
 * states.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Voip.Core;
using Timer = System.Timers.Timer;

namespace IxveZa {
    public class OutgoingCall : VoipCall {
        /// <summary>
        /// Members are ordered along the call's progress, and HandleLocalCandidates and
        /// HandleRemoteCandidates compare states with &lt;, &lt;=, &gt; and &gt;=, so reordering
        /// them changes when candidates are sent or applied.
        /// </summary>
        public enum State {
            Init, CreateOffer, SetOffer,
            AwaitVanillaIce, CompleteVanillaIce, SendOffer, SendLocalCandidates,
            AwaitAnswer, SetAnswer, ApplyRemoteCandidates,
            AwaitConnect, AwaitReconnect, Connected, Terminated
        }

        /// <summary>
        /// Each state accepts one command; the only cycle is Connected going to AwaitReconnect on
        /// GoBack and back to Connected on Continue.
        /// </summary>
        class OutgoingCallMachine : StateMachine<State> {
            public OutgoingCallMachine(Dictionary<State, Action<State>> actions) :
                base(State.Init, actions, sTransitions, sDefaultTransitions, VoipStatics.TaskFactory) { }

            private static readonly Dictionary<State, Transitions> sTransitions =
                new Dictionary<State, Transitions> {
                    {State.Init, new Transitions{
                        {Command.Start, State.CreateOffer}
                    }},
                    {State.CreateOffer, new Transitions{
                        {Command.Continue, State.SetOffer}
                    }},
                    {State.SetOffer, new Transitions{
                        {Command.Continue, State.AwaitVanillaIce}
                    }},
                    {State.AwaitVanillaIce, new Transitions{
                        {Command.Continue, State.CompleteVanillaIce}
                    }},
                    {State.CompleteVanillaIce, new Transitions{
                        {Command.Continue, State.SendOffer}
                    }},
                    {State.SendOffer, new Transitions{
                        {Command.Continue, State.SendLocalCandidates}
                    }},
                    {State.SendLocalCandidates, new Transitions{
                        {Command.Continue, State.AwaitAnswer}
                    }},
                    {State.AwaitAnswer, new Transitions{
                        {Command.Continue, State.SetAnswer}
                    }},
                    {State.SetAnswer, new Transitions{
                        {Command.Continue, State.ApplyRemoteCandidates}
                    }},
                    {State.ApplyRemoteCandidates, new Transitions{
                        {Command.Continue, State.AwaitConnect}
                    }},
                    {State.AwaitConnect, new Transitions{
                        {Command.Continue, State.Connected}
                    }},
                    {State.AwaitReconnect, new Transitions{
                        {Command.Continue, State.Connected},
                    }},
                    {State.Connected, new Transitions{
                        {Command.GoBack, State.AwaitReconnect}
                    }}
                };

            /// <summary>
            /// Terminate and Error both lead to Terminated; Disconnect and HandleByeSignal issue
            /// Terminate without naming the current state.
            /// </summary>
            private static readonly Transitions sDefaultTransitions =
                new Transitions {
                    {Command.Terminate, State.Terminated},
                    {Command.Error,     State.Terminated}
                };
        }

        private readonly OutgoingCallMachine mStateMachine;

        /// <summary>
        /// Copied into the offer message; it stays null when Create is called without it.
        /// </summary>
        private String mConfId;
        /// <summary>
        /// When true, the offer is held back until gathering completes or the ICE timer expires, so
        /// candidates travel inside the offer instead of trickling afterwards.
        /// </summary>
        private bool mVanillaIce;

        /// <summary>
        /// Shared by AwaitVanillaIce, AwaitAnswer, AwaitConnect and AwaitReconnect;
        /// CompleteVanillaIce, SetAnswer, Connected and Terminated disable it and set it to null.
        /// </summary>
        private Timer mTimer;

        /// <summary>
        /// Set in OnCreateSdpSuccess after outbound filtering; read by ActionSetOffer and
        /// ActionSendOffer.
        /// </summary>
        private SessionDescription mOffer;
        private SessionDescription mAnswer;
        /// <summary>
        /// Set by a complete gathering report or by the vanilla ICE timer firing.
        /// </summary>
        private bool mIceCompleted;
        /// <summary>
        /// Switches the external state from Routing to Ringing in GetExternalState.
        /// </summary>
        private bool mRecvdRinging;
        /// <summary>
        /// Keeps the connected signal to a single send, so returning from AwaitReconnect does not
        /// resend it.
        /// </summary>
        private bool mPrevConnected;

        private OutgoingCall(SignalChannel signalChannel, ClEmployee caller, string confId, bool vanillaIce)
            : base(signalChannel, GenerateSessionId()) {
            this.CallerInfo = caller;

            this.mConfId = confId;
            this.mVanillaIce = vanillaIce;

            // Init has no action because the machine starts there, and StartMachine moves it on
            // with Start.
            var actions =
                new Dictionary<State, Action<State>> {
                    {State.CreateOffer,            this.ActionCreateOffer},
                    {State.SetOffer,               this.ActionSetOffer},
                    {State.AwaitVanillaIce,        this.ActionAwaitVanillaIce},
                    {State.CompleteVanillaIce,     this.ActionCompleteVanillaIce},
                    {State.SendOffer,              this.ActionSendOffer},
                    {State.SendLocalCandidates,    this.ActionSendLocalCandidates},
                    {State.AwaitAnswer,            this.ActionAwaitAnswer},
                    {State.SetAnswer,              this.ActionSetAnswer},
                    {State.ApplyRemoteCandidates,  this.ActionApplyRemoteCandidates},
                    {State.AwaitConnect,           this.ActionAwaitConnect},
                    {State.AwaitReconnect,         this.ActionAwaitReconnect},
                    {State.Connected,              this.ActionConnected},
                    {State.Terminated,             this.ActionTerminate},
                };
            this.mStateMachine = new OutgoingCallMachine(actions);

            this.mStateMachine.StateChanged += this.NotifyStateChanged;
        }

        public static OutgoingCall Create(SignalChannel signalChannel, ClEmployee caller, string confId = null, bool vanillaIce = false) {
            return new OutgoingCall(signalChannel, caller, confId, vanillaIce);
        }

        /// <summary>
        /// The ?. covers calls made before the constructor assigns mStateMachine, which are
        /// reported as Init. Terminated relies on TerminateInfo, which Disconnect and
        /// HandleByeSignal set before issuing Terminate.
        /// </summary>
        protected override VoipCallState GetExternalState() {
            switch (this.mStateMachine?.CurrentState ?? State.Init) {
                case State.Init:
                case State.CreateOffer:
                case State.SetOffer:
                case State.AwaitVanillaIce:
                case State.CompleteVanillaIce:
                case State.SendOffer:
                case State.SendLocalCandidates:
                case State.AwaitAnswer:
                    // Every state up to AwaitAnswer reports Routing until a ringing signal
                    // arrives, then Ringing.
                    return this.mRecvdRinging ? VoipCallState.Ringing : VoipCallState.Routing;

                case State.SetAnswer:
                case State.ApplyRemoteCandidates:
                case State.AwaitConnect:
                    return VoipCallState.Connecting;

                case State.AwaitReconnect:
                case State.Connected:
                    return VoipCallState.Incall;
                    
                case State.Terminated:
                    return this.TerminateInfo.MapToState();

                default:
                    throw new Exception("Unknown state");
            }
        }

        internal override void StartMachine() {
            this.mStateMachine.MoveNext(Command.Start, State.Init);
        }

        /// <summary>
        /// The stream is added before CreateOffer so the offer describes local media; the result
        /// arrives in OnCreateSdpSuccess or OnCreateSdpFailure.
        /// </summary>
        private void ActionCreateOffer(State state) {
            this.Connection.AddStream();
            this.Connection.CreateOffer(this.CreateSdpObserverProxy, GenerateSdpConstraints());
        }

        private void ActionSetOffer(State state) {
            // Completion comes back through OnSetSdpSuccess, which continues from SetOffer, or
            // OnSetSdpFailure.
            this.Connection.SetLocalDescription(this.SetSdpObserverProxy, this.mOffer.Typ, this.mOffer.Description);
        }

        private void ActionAwaitVanillaIce(State state) {
            // Passes straight through when not in vanilla mode, or when gathering finished during
            // SetOffer.
            if (!this.mVanillaIce || this.mIceCompleted) {
                this.mStateMachine.MoveNext(Command.Continue, state);
            } else {
                // HandleLocalCandidates resets this interval to IceTimeout_ms on each new candidate,
                // so the wait ends 5 s after the last candidate, not 5 s after entering the state.
                this.mTimer = new Timer {Interval = IceTimeout_ms, AutoReset = false, Enabled = true};
                // Elapsed fires on a timer thread, so the work is re-posted to the same
                // TaskFactory as the other callbacks. Setting mIceCompleted lets
                // ActionSendLocalCandidates flush candidates gathered since the offer was sent.
                this.mTimer.Elapsed += delegate {
                    VoipStatics.TaskFactory.StartNew(() => {
                        this.mIceCompleted = true;
                        this.mStateMachine.MoveNext(Command.Continue, state);
                    });
                };
            }

        }

        private void ActionCompleteVanillaIce(State state) {
            // Reached either from the timer or from HandleLocalCandidates after gathering
            // completed, so the timer may still be running and is stopped here.
            if (this.mTimer != null) {
                this.mTimer.Enabled = false;
                this.mTimer = null;
            }
            this.mStateMachine.MoveNext(Command.Continue, state);
        }

        private void ActionSendOffer(State state) {
            try {
                // The offer carries the caller's name and email, the conference id, the filtered
                // SDP and whatever TakeLocalCandidates returns at this point.
                var peerInfo = new PeerInfo {
                        FirstName = CallerInfo.FirstName,
                        LastName = CallerInfo.LastName,
                        EmailAddress = CallerInfo.EmailAddress
                };
                var msg = new SignalMessage {
                    Type = SignalMessage.MessageTypeFromString(this.mOffer.Typ),
                    PeerInfo = peerInfo,
                    ConfId = this.mConfId,
                    Sdp = this.mOffer.Description,
                    Candidates = TakeLocalCandidates()
                };
                SendSignal(msg);
            } catch (Exception) {
                Disconnect("internal-error");
                return;
            }
            this.mStateMachine.MoveNext(Command.Continue, state);
        }

        private void ActionSendLocalCandidates(State state) {
            // The state is now past SendOffer, so HandleLocalCandidates(true) sends any remaining
            // candidates as a transport message; without this, candidates left after a completed
            // gathering would never go out.
            if (this.mIceCompleted) {
                this.HandleLocalCandidates(true);
            }
            this.mStateMachine.MoveNext(Command.Continue, state);
        }

        private void ActionAwaitAnswer(State state) {
            // If no answer arrives within AnswerTimeout_ms, the call is ended with reason "ok".
            this.mTimer = new Timer {Interval = AnswerTimeout_ms, AutoReset = false, Enabled = true};
            this.mTimer.Elapsed += delegate {
                this.Disconnect("ok");
            };
        }

        private void ActionSetAnswer(State state) {
            // Stops the answer timer started in AwaitAnswer; the outcome of setting the remote
            // description arrives in OnSetSdpSuccess or OnSetSdpFailure.
            if (this.mTimer != null) {
                this.mTimer.Enabled = false;
                this.mTimer = null;
            }
            this.Connection.SetRemoteDescription(this.SetSdpObserverProxy, this.mAnswer.Typ, this.mAnswer.Description);
        }

        private void ActionApplyRemoteCandidates(State state) {
            // The state is now ApplyRemoteCandidates, so the >= check in HandleRemoteCandidates
            // passes and candidates received before the answer are applied.
            this.HandleRemoteCandidates();
            this.mStateMachine.MoveNext(Command.Continue, state);
        }

        private void ActionAwaitConnect(State state) {
            // ICE may already have connected before this state was entered; otherwise
            // OnIceConnectionChange continues, or the timer ends the call with connection-error.
            if (this.IsConnected) {
                this.mStateMachine.MoveNext(Command.Continue, state);
            } else {
                this.mTimer = new Timer {Interval = ConnectTimeout_ms, AutoReset = false, Enabled = true};
                this.mTimer.Elapsed += delegate {
                    this.Disconnect("connection-error");
                };
            }
        }

        private void ActionAwaitReconnect(State state) {
            // Entered from Connected when ICE reports disconnected; the connection has
            // ReconnectTimeout_ms to recover before the call ends with bad-quality.
            this.mTimer = new Timer {Interval = ReconnectTimeout_ms, AutoReset = false, Enabled = true};
            this.mTimer.Elapsed += delegate {
                this.Disconnect("bad-quality");
            };
        }

        private void ActionConnected(State state) {
            // Stops whichever timer AwaitConnect or AwaitReconnect started.
            if (this.mTimer != null) {
                this.mTimer.Enabled = false;
                this.mTimer = null;
            }

            if (!this.mPrevConnected) {
                // A failure to send the connected signal is ignored and the call stays connected.
                try {
                    SendSignal(new SignalMessage {Type = SignalMessage.MessageType.connected});
                } catch (Exception) { }
                this.mPrevConnected = true;
            }
        }

        private void ActionTerminate(State state) {
            if (this.mTimer != null) {
                this.mTimer.Enabled = false;
                this.mTimer = null;
            }

            // Stops any running timer before Deinit, so no timeout can call Disconnect afterwards.
            Deinit();
        }

        //@override
        public override void Ring() {
            // The audio session is started synchronously on the task factory. On failure the call
            // is terminated with internal-error before AudioBusyException is thrown, and the
            // interruption handler is subscribed only after a successful start.
            VoipStatics.TaskFactory.StartNewSync(() => {
                try {
                    PlatformStuff.Audio.StartSession(AudioStartMode.Outgoing);
                } catch (Exception) {
                    Disconnect("internal-error");
                    throw new AudioBusyException();
                }
                PlatformStuff.Audio.AudioInterrupted += this.AudioStuff_HandleAudioInterrupted;
            });
        }

        //@override
        public override void Accept() {
            throw new InvalidOperationException("OutgoingCall cannot receive offers.");
        }

        //@override
        protected override void Disconnect(string reason) {
            // The first argument is true here and false in HandleByeSignal, which is the only
            // difference between ending the call locally and on a bye.
            this.TerminateInfo = new CallTerminateInfo(true, reason);
            this.mStateMachine.MoveNext(Command.Terminate);
        }

        //@override
        protected override void HandleLocalCandidates(bool isComplete) {
            // Candidates reported after termination are ignored.
            if (this.mStateMachine.CurrentState == State.Terminated) {
                return;
            }
            if (isComplete) {
                this.mIceCompleted = true;
            }

            // Before the offer is sent in vanilla mode, candidates stay queued for the offer. For
            // example, a completion arriving during SetOffer only sets mIceCompleted, and
            // ActionAwaitVanillaIce later passes straight through. A completion during
            // AwaitVanillaIce continues from there. Otherwise the timer restarts its interval.
            if (this.mVanillaIce && this.mStateMachine.CurrentState <= State.SendOffer) {
                if (this.mIceCompleted) {
                    this.mStateMachine.MoveNext(Command.Continue, State.AwaitVanillaIce);
                } else if (this.mTimer != null) {
                    // As we're trickling now... Allow until Complete is received, or 5s
                    // has passed since the last ice candidate has been recvd
                    this.mTimer.Interval = IceTimeout_ms;
                }
            } else if (this.mStateMachine.CurrentState > State.SendOffer) {
                // After the offer is sent, new candidates trickle out as transport messages, and
                // an empty batch sends nothing.
                List<IceCandidate> candidates = TakeLocalCandidates();
                if (candidates.Count > 0) {
                    try {
                        SendSignal(new SignalMessage {
                            Type = SignalMessage.MessageType.transport,
                            Candidates = candidates
                        });
                    } catch (Exception) {
                        Disconnect("internal-error");
                    }
                }
            }
        }

        //@override
        protected override void HandleRemoteCandidates() {
            if (this.mStateMachine.CurrentState == State.Terminated) {
                return;
            }

            // Earlier states leave remote candidates for ActionApplyRemoteCandidates, because the
            // remote description is not yet set.
            if (this.mStateMachine.CurrentState >= State.ApplyRemoteCandidates) {
                foreach (var candidate in TakeRemoteCandidates()) {
                    this.Connection.AddIceCandidate(candidate.Mid, candidate.Label, candidate.Sdp);
                }
            }
        }

        //@override
        protected override void HandleOfferSignal(SignalMessage msg) {
        }

        //@override
        protected override void HandleAnswerSignal(SignalMessage msg) {
            // Only the first answer's AnswerId is kept.
            if (this.AnswerId == null) {
                this.AnswerId = msg.AnswerId;
            }
            // The answer SDP passes through the inbound filter before it is stored for
            // ActionSetAnswer.
            this.mAnswer = new
                SessionDescription(msg.Type.ToString(), Settings.FilterInboundSdp(msg.Sdp));
            // The Continue names AwaitAnswer as the state it is meant for.
            this.mStateMachine.MoveNext(Command.Continue, State.AwaitAnswer);
        }

        //@override
        protected override void HandleRingingSignal(SignalMessage msg) {
            this.mRecvdRinging = true;
            // Raised by hand because the ringing flag changes the external state without any
            // machine transition.
            this.NotifyStateChanged(this, EventArgs.Empty);
        }

        //@override
        protected override void HandleByeSignal(SignalMessage msg) {
            this.TerminateInfo = new CallTerminateInfo(false, msg.Reason);
            this.mStateMachine.MoveNext(Command.Terminate);
        }

        //@override
        protected override void OnCreateSdpSuccess(string typ, string sdp) {
            VoipStatics.TaskFactory.StartNew(() => {
                // Checked inside the posted task, since the call may have terminated between the
                // callback and the task running.
                if (this.mStateMachine.CurrentState == State.Terminated) {
                    return;
                }
                base.OnCreateSdpSuccess(typ, sdp);

                // Only offer creation uses this callback; a success in any other state is passed
                // to the base class and otherwise ignored.
                switch (this.mStateMachine.CurrentState) {
                    case State.CreateOffer:
                        this.mOffer =
                            new SessionDescription(typ, Settings.FilterOutboundSdp(sdp));
                        this.mStateMachine.MoveNext(Command.Continue, State.CreateOffer);
                        break;
                }
            });
        }

        //@override
        protected override void OnCreateSdpFailure(string error) {
            VoipStatics.TaskFactory.StartNew(() => {
                if (this.mStateMachine.CurrentState == State.Terminated) {
                    return;
                }
                base.OnCreateSdpFailure(error);

                switch (this.mStateMachine.CurrentState) {
                    case State.CreateOffer:
                        this.Disconnect("internal-error");
                        break;
                }
            });
        }

        //@override
        protected override void OnSetSdpSuccess() {
            VoipStatics.TaskFactory.StartNew(() => {
                if (this.mStateMachine.CurrentState == State.Terminated) {
                    return;
                }
                base.OnSetSdpSuccess();
                // One callback serves both descriptions, so both SetAnswer and SetOffer are named
                // as states to continue from.
                this.mStateMachine.MoveNext(Command.Continue, State.SetAnswer, State.SetOffer);
            });
        }

        //@override
        protected override void OnSetSdpFailure(string error) {
            VoipStatics.TaskFactory.StartNew(() => {
                if (this.mStateMachine.CurrentState == State.Terminated) {
                    return;
                }
                base.OnSetSdpFailure(error);

                // A failure outside SetOffer or SetAnswer is passed to the base class only.
                switch (this.mStateMachine.CurrentState) {
                    case State.SetAnswer: // fall-through
                    case State.SetOffer:
                        this.Disconnect("internal-error");
                        break;
                }
            });
        }

        //@override
        protected override void OnIceConnectionChange(ClWebRTC.ClIceConnectionState newState) {
            VoipStatics.TaskFactory.StartNew(() => {
                if (this.mStateMachine.CurrentState == State.Terminated) {
                    return;
                }
                base.OnIceConnectionChange(newState);

                // Connected continues from AwaitConnect or AwaitReconnect; Failed ends the call;
                // Disconnected while Connected goes back to AwaitReconnect and its timer.
                if (newState == ClWebRTC.ClIceConnectionState.kIceConnectionConnected) {
                    this.mStateMachine.MoveNext(Command.Continue, State.AwaitConnect, State.AwaitReconnect);
                }
                else if (newState == ClWebRTC.ClIceConnectionState.kIceConnectionFailed) {
                    this.Disconnect("connection-error");
                }
                else if (newState == ClWebRTC.ClIceConnectionState.kIceConnectionDisconnected) {
                    this.mStateMachine.MoveNext(Command.GoBack, State.Connected);
                }
            });
        }
    }
}
