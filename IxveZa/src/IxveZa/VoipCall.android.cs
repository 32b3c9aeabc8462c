/*
 * Shared base for one WebRTC voice call: it owns the peer connection, queues ICE candidates in
 * both directions, turns signalling messages into calls to abstract handlers, and reports state
 * changes. Signal messages and the error and ICE callbacks are posted onto VoipStatics.TaskFactory
 * before they touch call state. Local candidates collect in mLocalCandidates and are released in
 * batches through HandleLocalCandidates, either by a 500 ms quiet-period timer or when gathering
 * completes. Subclasses drive the state machine through GetExternalState; NotifyStateChanged
 * compares it with the recorded state and, on a change, updates timing and stats polling and
 * raises StateChanged. Deinit ends audio, sends a bye when the local side ended the call, and
 * closes the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClWebRTC;
using IxveZa;
using Newtonsoft.Json;
using Segment.Model;
using Voip.Core;
using EventArgs = System.EventArgs;
using System.IO;
using System.Timers;

namespace IxveZa
{
	/// <summary>
	/// GetExternalState is the source of truth; CurrentState only mirrors it after
	/// NotifyStateChanged runs.
	/// </summary>
	public abstract class VoipCall : AbstractCall, IVoipCall
	{
		protected const int IceTimeout_ms = 5000;
		protected const int AnswerTimeout_ms = 30000;
		protected const int ConnectTimeout_ms = 25000;
		protected const int ReconnectTimeout_ms = 5000;

		private const string PathPrefix = "/sdcard/";
		private const string TraceFileName = "trace.txt";
		private const string RecordFilePrefix = "audio";

		/// <summary>
		/// Null until the Connection getter first runs; use the property, not this field.
		/// </summary>
		private ClPeerConnection mConnection;
		/// <summary>
		/// TURN URI chosen once at construction from connectivity results; null means no ICE server
		/// is configured.
		/// </summary>
		private string mIceUri;
		/// <summary>
		/// Filled by OnIceCandidate and drained by TakeLocalCandidates; the remote queue is filled
		/// from offer, answer and transport messages and drained by TakeRemoteCandidates.
		/// </summary>
		private readonly ConcurrentQueue<IceCandidate> mLocalCandidates;
		private readonly ConcurrentQueue<IceCandidate> mRemoteCandidates;
		/// <summary>
		/// One-shot timer that flushes local candidates once they stop arriving; Deinit sets it to
		/// null.
		/// </summary>
		private Timer mIceTimer;
		/// <summary>
		/// Time of the last tracked event, the base for ElapsedTime in TrackStateChange.
		/// </summary>
		private DateTime mLastStateTime;
		/// <summary>
		/// Polls stats every 2.5 s; NotifyStateChanged and Hangup turn it on and off.
		/// </summary>
		private Timer mStatsTimer;

		#region abstract functions
		public abstract void Ring();
		public abstract void Accept();
		internal abstract void StartMachine();
		protected abstract void Disconnect(string reason);
		protected abstract void HandleLocalCandidates(bool isComplete);
		protected abstract void HandleRemoteCandidates();
		protected abstract void HandleOfferSignal(SignalMessage msg);
		protected abstract void HandleAnswerSignal(SignalMessage msg);
		protected abstract void HandleRingingSignal(SignalMessage msg);
		protected abstract void HandleByeSignal(SignalMessage msg);
		protected abstract VoipCallState GetExternalState();
		#endregion

		#region constructor
		/// <summary>
		///  Constructor.
		///  This handles call state properties that are common to incoming and outgoing calls
		/// </summary>
		/// <param name="signalChannel"></param>
		/// <param name="offerId"></param>
		public VoipCall(SignalChannel signalChannel, string offerId)
		{
			SignalChannel = signalChannel;
			SignalChannel.MessageReceived += SignalChannel_HandleMessageReceived;
			SignalChannel.MessageSendFailed += SignalChannel_HandleMessageFailed;

			mLocalCandidates = new ConcurrentQueue<IceCandidate>();
			mRemoteCandidates = new ConcurrentQueue<IceCandidate>();

			// With AutoReset off, each enable gives a single 500 ms wait, after which a partial
			// batch (isComplete false) goes to the subclass.
			mIceTimer = new Timer(500);
			mIceTimer.AutoReset = false;
			mIceTimer.Elapsed += delegate {
				VoipStatics.TaskFactory.StartNewSync(() => { HandleLocalCandidates(false); });
			};

			// Discovered bug with VPN + WIFI not getting turned off see below for this.
			// http://en.kioskea.net/faq/731-ios-and-windows-7-vpn-doesn-t-work-when-you-re-connected-to-a-wifi 
			//
			// We ignore turn when UDP is open but there was strange behavior when testing.
			// 1. Using no VPN at all with wifi turned off
			// 2. Using VPN and wifi and never turning off wifi
			// In cases 1 and 2 voip wasn't working properly 
			// If the user has wifi on and is using VPN they will run into this issue and need to turn wifi off.
			//
			mIceUri = GetIceUri(IsGroupCall);

			mStatsTimer = new Timer(2500);
			mStatsTimer.Elapsed += delegate {
				// Stats are requested only while in call; the report comes back through
				// StatsObserverProxy.
				if (GetExternalState() == VoipCallState.Incall)
				{
					Connection.GetStats(StatsObserverProxy);
				}
			};

			Stats = new VoipCallStats(offerId);
			OfferId = offerId;
			// Seeds CurrentState so the first NotifyStateChanged fires only on a real change.
			CurrentState = GetExternalState();
			IsMuted = false;
			// MinValue means the call has not yet reached Incall.
			StartTime = DateTime.MinValue;

			PlatformStuff.Audio.Prepare();
			// Tracking runs last because it reads OfferId, the peer id and mIceUri set above.
			TrackCreate();
		}
		#endregion

		#region events
		public event EventHandler<VoipCallStateChangedEventArgs> StateChanged
		{
			// Subscribers are stored as WeakEventHandler wrappers, so remove has to find the
			// wrapper matching the original delegate rather than removing value itself.
			add { mStateChanged += WeakEventHandler<VoipCallStateChangedEventArgs>.Create(value, h => mStateChanged -= h); }
			remove { mStateChanged -= WeakEventHandler<VoipCallStateChangedEventArgs>.EventFindWeakHandler(mStateChanged, value); }
		}
		/// <summary>
		/// Starts as an empty delegate so raising it needs no null check.
		/// </summary>
		private EventHandler<VoipCallStateChangedEventArgs> mStateChanged = delegate { };
		#endregion

		#region properties
		internal SignalChannel SignalChannel { get; private set; }

		protected ClPeerConnection Connection
		{
			get
			{
				if (mConnection == null)
				{
					// Any first use creates the connection, including the Close in Deinit.
					mConnection = VoipStatics.PcFactory.CreatePeerConnection(GetIceServers(mIceUri), new ClStringVector(), PeerConnectionObserverProxy, "");
				}
				return mConnection;
			}
		}

		// VoipCallReceivedEventArgs need access to these.
		protected string AnswerId { get; set; }

		protected CallTerminateInfo TerminateInfo { get; set; }

		protected bool IsConnected { get; private set; }

		/// <summary>
		/// Transport by preference: UDP open gives UDP TURN on 3478, or none when TURN is optional;
		/// else TCP open gives TCP TURN on 80; otherwise TCP on 443, the fallback when neither
		/// check reported Open.
		/// </summary>
		private static string GetIceUri(bool isTurnOptional)
		{
			if (VoipStatics.ConnectivityCheck.UdpStatus == ConnectivityCheck.ConnectivityStatus.Open)
			{
				if (isTurnOptional)
				{
					return null;
				}
				return string.Format("turn:{0}:{1}", ConnectionConsts.TurnUri.Host, 3478);
			}
			else if (VoipStatics.ConnectivityCheck.TcpStatus == ConnectivityCheck.ConnectivityStatus.Open)
			{
				return string.Format("turn:{0}:{1}?transport=tcp", ConnectionConsts.TurnUri.Host, 80);
			}
			else
			{
				return string.Format("turn:{0}:{1}?transport=tcp", ConnectionConsts.TurnUri.Host, 443);
			}
		}

		private static ClIceServerVector GetIceServers(string iceUri)
		{
			ClIceServerVector servers = new ClIceServerVector();
			// A null URI yields an empty server list.
			if (iceUri != null)
			{
				servers.Add(new ClIceServer() { uri = iceUri, username = "TURN_USERNAME", password = "TURN_PASSWORD" });
			}
			return servers;
		}
		#endregion

		#region public properties
		public bool IsGroupCall { get { return SignalChannel.PeerId.IsGroup; } }
		/// <summary>
		/// int.Parse throws if the peer number is not an integer.
		/// </summary>
		public int PeerId { get { return int.Parse(SignalChannel.PeerId.Number); } }
		public string OfferId { get; private set; }
		public ClEmployee CallerInfo { get; protected set; }
		public VoipCallState CurrentState { get; private set; }
		public DateTime StartTime { get; private set; }
		public VoipCallStats Stats { get; private set;  }
		public bool IsMuted { get; private set;  }
		#endregion

		#region internal functions

		private void Hangup(string reason)
		{
			// Stats polling stops at once; the teardown itself runs on the call's task factory.
			mStatsTimer.Enabled = false;
			VoipStatics.TaskFactory.StartNewSync(() => { Disconnect(reason); });
		}
		#endregion

		#region public functions
		public void Hangup()
		{
			// "ok" and "reject" are the reasons Deinit handles specially when they reach
			// TerminateInfo.
			Hangup("ok");
		}

		public void Reject()
		{
			Hangup("reject");
		}

		public void MuteSound(bool mute)
		{
			VoipStatics.TaskFactory.StartNewSync(() =>
			{
				// IsMuted is updated before the connection is told.
				IsMuted = mute;
				Connection.Mute(IsMuted);
			});
		}

		public void InsertDtmfTone(DtmfTone tone, int duration)
		{
		}

		#endregion

		#region protected functions
		protected static string GenerateSessionId()
		{
			return Guid.NewGuid().ToString();
		}

		protected static ClStringVector GenerateSdpConstraints()
		{
			return new ClStringVector { "VoiceActivityDetection" };
		}

		/// <summary>
		/// Has an event-handler signature so it can be hooked to state-machine events; it does
		/// nothing unless GetExternalState differs from CurrentState.
		/// </summary>
		protected void NotifyStateChanged(object sender, EventArgs args)
		{
			VoipCallState oldState = CurrentState;
			VoipCallState newState = GetExternalState();
			if (newState == oldState)
			{
				return;
			}

			CurrentState = newState;
			switch (newState)
			{
				case VoipCallState.Connecting:
					PlatformStuff.Audio.EnterCall();
					break;

				case VoipCallState.Incall:
					// Only the first entry into Incall sets StartTime, so leaving and re-entering
					// Incall keeps the original start.
					if (StartTime.Equals(DateTime.MinValue))
					{
						StartTime = DateTime.UtcNow;
					}
					mStatsTimer.Enabled = true;
					break;

				default:
					mStatsTimer.Enabled = false;
					// Flushes only on a direct move from Incall to an ended state; for example,
					// Incall to EndedLocal flushes, but Connecting to EndedFailed does not.
					if (newState.IsEnded() && oldState == VoipCallState.Incall)
					{
						Stats.Flush();
					}
					break;
			}

			TrackStateChange(oldState, newState);
			// Subscribers run on a separate task, so they cannot block call processing and may
			// find CurrentState has already moved on.
			ClTask.Run(() => mStateChanged(this, new VoipCallStateChangedEventArgs(newState)));
		}

		protected List<IceCandidate> TakeLocalCandidates()
		{
			return TakeCandidates(mLocalCandidates);
		}

		protected List<IceCandidate> TakeRemoteCandidates()
		{
			return TakeCandidates(mRemoteCandidates);
		}

		/// <summary>
		/// Drains only what is queued at this moment; candidates added concurrently wait for the
		/// next take, and an empty queue gives an empty list.
		/// </summary>
		private List<IceCandidate> TakeCandidates(ConcurrentQueue<IceCandidate> queue)
		{
			List<IceCandidate> candidates = new List<IceCandidate>();
			IceCandidate candidate;
			while (queue.TryDequeue(out candidate))
			{
				candidates.Add(candidate);
			}
			return candidates;
		}

		protected void SendSignal(SignalMessage msg)
		{
			// Every outgoing message is stamped with this call's offer and answer ids.
			msg.OfferId = OfferId;
			msg.AnswerId = AnswerId;
			SignalChannel.SendMessage(msg);
		}

		/// <summary>
		/// TerminateInfo must be set first. "ok" ends audio normally, "reject" ends it normally
		/// only when local, and any other reason ends it abnormally.
		/// </summary>
		protected void Deinit()
		{
			PlatformStuff.Audio.AudioInterrupted -= AudioStuff_HandleAudioInterrupted;
			switch (TerminateInfo.Reason)
			{
				case "ok":
					PlatformStuff.Audio.EndSession(AudioEndMode.Normal);
					break;
				case "reject":
					if (TerminateInfo.IsFromLocal)
					{
						PlatformStuff.Audio.EndSession(AudioEndMode.Normal);
					}
					else
					{
						PlatformStuff.Audio.EndSession(AudioEndMode.Abnormal);
					}
					break;
				default:
                    PlatformStuff.Audio.EndSession(AudioEndMode.Abnormal);
					break;
			}

			// After this, OnIceCandidate and OnIceGatheringChange must not reach the timer; they
			// return early once the external state is ended.
			if (mIceTimer != null)
			{
				mIceTimer.Enabled = false;
				mIceTimer = null;
			}

			if (TerminateInfo.IsFromLocal)
			{
				// Only a locally initiated end sends a bye; a remote bye needs no reply.
				try
				{                        
					SendSignal(new SignalMessage { Type = SignalMessage.MessageType.bye, Reason = TerminateInfo.Reason });
				}
				catch (Exception)
				{
					// Ignore any exceptions, this unfortunately can happen periodically because
					// the signal channel is unreliable with read / write and can get simultaneously closed by remote.
				}

			}

			// Closing last lets the bye go out before media is torn down.
			Connection.Close();

		}

		protected void AudioStuff_HandleAudioInterrupted(object sender, AudioInterruptedEventArgs e)
		{
		}

		private void SignalChannel_HandleMessageReceived(SignalMessage msg)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				// After the call ends, the peer may still be waiting: any non-bye message is
				// answered with another bye if we hung up, and otherwise dropped.
				if (GetExternalState().IsEnded())
				{
					if (msg.Type != SignalMessage.MessageType.bye && TerminateInfo.IsFromLocal)
					{
						// the remote party may be waiting
						// the call has ended without a bye so send one
						SendSignal(new SignalMessage { Type = SignalMessage.MessageType.bye, Reason = TerminateInfo.Reason });
					}
					return;
				}

				switch (msg.Type)
				{
					case SignalMessage.MessageType.offer:
						// Candidates sent with an offer or answer are queued before the handler
						// runs, so the handler can take them with TakeRemoteCandidates.
						if (msg.Candidates != null)
						{
							foreach (IceCandidate c in msg.Candidates)
							{
								mRemoteCandidates.Enqueue(c);
							}
						}
						HandleOfferSignal(msg);
						break;
					case SignalMessage.MessageType.answer:
						if (msg.Candidates != null)
						{
							foreach (IceCandidate c in msg.Candidates)
							{
								mRemoteCandidates.Enqueue(c);
							}
						}
						HandleAnswerSignal(msg);
						break;
					case SignalMessage.MessageType.ringing:
						HandleRingingSignal(msg);
						break;
					case SignalMessage.MessageType.transport:
						// A transport message without candidates is ignored.
						if (msg.Candidates != null)
						{
							foreach (IceCandidate c in msg.Candidates)
							{
								mRemoteCandidates.Enqueue(c);
							}
							HandleRemoteCandidates();
						}
						break;
					case SignalMessage.MessageType.bye:
						HandleByeSignal(msg);
						break;
				}
			});
		}

		private void SignalChannel_HandleMessageFailed(SignalMessage msg)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				// A failed send ends the call only during setup; informational messages, ended
				// calls and calls already in Incall ignore the failure.
				if (msg.IsInformational() || GetExternalState().IsEnded())
				{
					// we don't need to be able to send informational messages.
					// can either kill the channel if we fail to send a signal
					// or move on and wait for the peer to hang up after a timeout

					return;
				}
				if (GetExternalState() == VoipCallState.Incall)
				{
					// can occur when sending candidates after we're already
					// connected.
					return;
				}
				Disconnect("connection-error");
			});

		}

		protected override void OnError()
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				// CallTerminateInfo.MapToState turns "internal-error" into EndedFailed.
				Disconnect("internal-error");
			});
		}

		protected override void OnIceConnectionChange(ClIceConnectionState newState)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				// Only updates IsConnected, which gates OnStatsComplete; other ICE states leave
				// the flag unchanged.
				switch (newState)
				{
					case ClIceConnectionState.kIceConnectionConnected:
						IsConnected = true;
						break;
					case ClIceConnectionState.kIceConnectionFailed:
					case ClIceConnectionState.kIceConnectionDisconnected:
						IsConnected = false;
						break;
				}
			});
		}

		protected override void OnIceGatheringChange(ClIceGatheringState newState)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				if (GetExternalState().IsEnded())
				{
					return;
				}
				// Completion cancels the pending batch timer and flushes with isComplete true,
				// marking the final batch.
				if (newState == ClIceGatheringState.kIceGatheringComplete)
				{
					mIceTimer.Enabled = false;
					HandleLocalCandidates(true);
				}
			});
		}

		protected override void OnIceCandidate(string mid, int index, string sdp)
		{
			VoipStatics.TaskFactory.StartNew(() =>
			{
				if (GetExternalState().IsEnded())
				{
					return;
				}

				// Ignore TCP - removes unnecessary traffic.
				string[] args = sdp.Split(new[] {' '}, 4);
				// Field 2 of the candidate line is the transport, e.g. "candidate:1 1 tcp ..."
				// gives args[2] == "tcp".
				if (args != null && args[2] != "tcp")
				{
					// The "a=" prefix and CRLF make Sdp a complete SDP attribute line.
					mLocalCandidates.Enqueue(new IceCandidate { Mid = mid, Label = index, Sdp = string.Format("a={0}\r\n", sdp) });
				}

				// Re-armed on every candidate, TCP ones included, so batching waits for the burst
				// to settle; a running timer is stopped first, as enabling it again does not
				// restart it.
				mIceTimer.Enabled = false;
				mIceTimer.Enabled = true;
			});
		}

		protected override void OnStatsComplete(string report)
		{
			// Reports that arrive while ICE is not connected are discarded.
			if (IsConnected)
			{
				ClTask.Run(() =>
				{
					Stats.HandleReport(report);
				});
			}
		}
		#endregion

		#region tracking
		private void TrackCreate()
		{
			// IsInitiator is "True" only when the runtime type is exactly OutgoingCall.
			Properties args = new Properties {
				{ "OfferId", OfferId },
				{ "Time", DateTime.UtcNow },
				{ "IsInitiator", (GetType() == typeof(OutgoingCall)).ToString() },
				{ "PeerId", SignalChannel.PeerId.ToString() },
				{ "ICE", mIceUri }
			};

			// The event goes to the tracking service and, as JSON with default properties, to the
			// stats endpoint, without waiting for either.
			ClTask.Run(() =>
			{
				AppServices.TrackingService.Event("voip_create", args);
				AppServices.InstantMessagingService.Send(new StatsEndpoint("voip_create"), new InstantMessage() { Payload = JsonConvert.SerializeObject(AppServices.TrackingService.AddDefaultProperties(args)) }, false);
			});

			// Starts the clock for the first ElapsedTime.
			mLastStateTime = DateTime.UtcNow;
		}

		private void TrackStateChange(VoipCallState oldState, VoipCallState newState)
		{
			Properties args = new Properties {
				{ "OfferId", OfferId },
				{ "Time", DateTime.UtcNow },
				{ "ElapsedTime", Math.Round(DateTime.UtcNow.Subtract(mLastStateTime).TotalMilliseconds).ToString() },
				{ "NewState", newState.ToString() },
				{ "OldState", oldState.ToString() }
			};
			ClTask.Run(() =>
			{
				AppServices.TrackingService.Event("voip_state", args);
				AppServices.InstantMessagingService.Send(new StatsEndpoint("voip_state"), new InstantMessage() { Payload = JsonConvert.SerializeObject(AppServices.TrackingService.AddDefaultProperties(args)) }, false);
			});

			mLastStateTime = DateTime.UtcNow;
		}
		#endregion
	}
}
