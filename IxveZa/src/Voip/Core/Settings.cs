/*
 * Holds the call-signalling parts of the VoIP core: SDP text filters driven by static flags, a
 * command-driven state machine that applies transitions on a supplied TaskFactory, and a channel
 * that numbers, sends, acknowledges, retries and reorders SignalMessage objects. Outgoing messages
 * are serialized to JSON with Newtonsoft.Json and handed to an IInstantMessagingService under a
 * topic that SignalEndpoint builds from the sender and recipient ids. Incoming messages pass
 * through SignalChannel.ReceiveMessage, which passes acks to the retry list, drops old sequence
 * numbers and releases buffered messages in order. A RetryList timer resends unacknowledged
 * messages every two seconds until a per-type limit is reached, then raises MessageSendFailed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Voip.Core
{
    public static class Settings
    {
        /// <summary>
        /// Process-wide mutable flags; FilterOutboundSdp reads OpusEnabled on each call, so
        /// changing it affects every later outbound SDP.
        /// </summary>
        public static bool RingtoneEnabled = true;
        public static bool GoogleTurnEnabled = false;
        public static bool OpusEnabled = false;

        /// <summary>
        /// RTP payload type numbers that are written into the audio m-line and compared with the
        /// numbers on rtpmap and fmtp lines, through the int casts below.
        /// </summary>
        private enum PayloadType
        {
            PCMU = 0,
            PCMA = 8,
            G722 = 9,
            CN8 = 13,
            ISAC = 103,
            CN16 = 105,
            CN32 = 106,
            Opus = 111,
            TelephoneEvent = 126
        }
        
        /// <summary>
        /// The section only moves forward, from Main to Audio to Video, so an audio section that
        /// follows a video section is not filtered.
        /// </summary>
        private enum SdpSection
        {
            Main = 0,
            Audio = 1,
            Video = 2
        }

        /// <summary>
        /// Copies lines up to the first empty one or one starting with a control character,
        /// trimming each and ending it with CRLF. Example: "v=0\nm=audio 1 RTP/SAVPF 0\n\nx" yields
        /// "v=0\r\nm=audio 1 RTP/SAVPF 0\r\n".
        /// </summary>
        public static string FilterInboundSdp(string inSdp)
        {
            var outSdp = new StringBuilder();
            using (var reader = new StringReader(inSdp))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // Everything from this line on is dropped, including any later valid lines; a
                    // leading tab or NUL also ends the copy.
                    if (line.Length == 0 || Char.IsControl(line[0]))
                    {
                        break;
                    }
                    outSdp.AppendFormat("{0}\r\n", line.Trim());
                }
            }

            return outSdp.ToString();
        }

        /// <summary>
        /// Rewrites the audio section so it offers a fixed codec list and drops the rtpmap and fmtp
        /// lines of every other payload. Main and video lines, and audio attributes other than
        /// rtpmap and fmtp, pass through trimmed.
        /// </summary>
        public static string FilterOutboundSdp(string inSdp)
        {
            // Matches only an RTP/SAVPF audio m-line; match.Value keeps the text up to and
            // including the profile, and the payload list after it is replaced.
            var auRe = new Regex(@"^m=audio \d+ RTP/SAVPF ");
            // Group 1 is the attribute name and group 2 the payload number that decides whether
            // the line is kept.
            var rtpRe = new Regex(@"^a=(rtpmap|fmtp):(\d+) ");
            var outSdp = new StringBuilder();

            var section = SdpSection.Main;
            using (var reader = new StringReader(inSdp))
            {
                while (true)
                {
                    var line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    // The section is updated before filtering, so an m= line is handled as part of
                    // the section it opens.
                    switch (section)
                    {
                        case SdpSection.Main:
                            if (line.StartsWith("m=audio "))
                            {
                                section = SdpSection.Audio;
                            }
                            break;
                        case SdpSection.Audio:
                            if (line.StartsWith("m=video "))
                            {
                                section = SdpSection.Video;
                            }
                            break;
                        case SdpSection.Video:
                        default:
                            break;
                    }

                    switch (section)
                    {
                        case SdpSection.Main:
                            break;
                        case SdpSection.Audio:
                            Match match;
                            if ((match = auRe.Match(line)).Success)
                            {
                                // Example: "m=audio 9 RTP/SAVPF 111 103 0 8" with Opus off becomes
                                // "m=audio 9 RTP/SAVPF 103 0 105 13 126 ", and the final Trim
                                // removes the trailing space. The list is always in this order,
                                // whatever the input offered.
                                var payloads = new StringBuilder(match.Value);
                                if (OpusEnabled)
                                {
                                    payloads.AppendFormat("{0} ", (int)PayloadType.Opus);
                                }
                                payloads.AppendFormat("{0} ", (int)PayloadType.ISAC);
                                payloads.AppendFormat("{0} ", (int)PayloadType.PCMU);
                                payloads.AppendFormat("{0} ", (int)PayloadType.CN16);
                                payloads.AppendFormat("{0} ", (int)PayloadType.CN8);
                                payloads.AppendFormat("{0} ", (int)PayloadType.TelephoneEvent);
                                line = payloads.ToString();
                            }
                            else if ((match = rtpRe.Match(line)).Success)
                            {
                                // Group 2 holds only digits, but a digit run beyond int range
                                // makes int.Parse throw OverflowException.
                                switch (int.Parse(match.Groups[2].Value))
                                {
                                    case (int)PayloadType.Opus:
                                        if (!OpusEnabled)
                                        {
                                            // continue skips the append at the bottom of the loop,
                                            // which removes the line from the output.
                                            continue;
                                        }
                                        // Only the fmtp line gets the bitrate parameter; the Opus
                                        // rtpmap line is kept unchanged.
                                        if (match.Groups[1].Value == "fmtp")
                                        {
                                            // optimize for voip, limit bit-rate to 8000 bits per second
                                            line += "; maxaveragebitrate=8000";
                                        }
                                        break;
                                    case (int)PayloadType.ISAC:
                                    case (int)PayloadType.CN16:
                                    case (int)PayloadType.PCMU:
                                    case (int)PayloadType.CN8:
                                    case (int)PayloadType.TelephoneEvent:
                                        break;
                                    default:
                                        // A payload missing from the rewritten m-line loses its
                                        // rtpmap and fmtp lines, so the attributes match the
                                        // advertised list.
                                        continue;
                                }
                            }
                            break;
                        case SdpSection.Video:
                        default:
                            break;
                    }
                    // Every kept line, changed or not, is trimmed and ended with CRLF.
                    outSdp.AppendFormat("{0}\r\n", line.Trim());
                }
            }

            return outSdp.ToString();
        }
    }

    /// <summary>
    /// Maps the current state and a Command to the next state through per-state tables, falling
    /// back to the default table. MoveNext applies the change on the supplied TaskFactory, then
    /// runs the new state's action and raises StateChanged.
    /// </summary>
    public class StateMachine<TState>
    {
        public class StateInfo
        {
            public Action<TState> Action = null;
            public Transitions Transitions = new Transitions();

            public StateInfo()
            {
            }

            /// <summary>
            /// Returns this so the action and transitions of a state can be chained while it is
            /// built.
            /// </summary>
            public StateInfo SetAction(Action<TState> action)
            {
                Action = action;
                return this;
            }

            public StateInfo AddTransition(Command command, TState nextState)
            {
                // Indexer assignment replaces an earlier target for the same command instead of
                // throwing.
                Transitions[command] = nextState;
                return this;
            }
        }

        public class Transitions : Dictionary<Command, TState>
        {
            public Transitions()
            {
            }
        }

        /// <summary>
        /// The constructor stores these dictionaries by reference, so later edits to them change
        /// how the machine behaves.
        /// </summary>
        private Dictionary<TState, Action<TState>> mActions = null;
        private Dictionary<TState, Transitions> mTransitions = null;
        private Transitions mDefaultTransitions = null;
        System.Threading.Tasks.TaskFactory mTaskFactory = null;

        public StateMachine(TState initialState, Dictionary<TState, Action<TState>> actions, Dictionary<TState, Transitions> transitions, Transitions defaultTransitions, System.Threading.Tasks.TaskFactory taskFactory)
        {
            CurrentState = initialState;
            mActions = actions;
            mTransitions = transitions;
            mDefaultTransitions = defaultTransitions;
            mTaskFactory = taskFactory;
        }

        /// <summary>
        /// Starts with an empty delegate so it can be invoked without a null check. add stores a
        /// wrapper from IxveZa.WeakEventHandler&lt;EventArgs&gt;.Create, with a callback that
        /// detaches it, and remove looks that wrapper up by the original handler.
        /// </summary>
        private EventHandler<EventArgs> mStateChanged = (o, e) => { };
        public event EventHandler<EventArgs> StateChanged
        {
            add { mStateChanged += IxveZa.WeakEventHandler<EventArgs>.Create(value, h => mStateChanged -= h); }
            remove { mStateChanged -= IxveZa.WeakEventHandler<EventArgs>.EventFindWeakHandler(mStateChanged, value); }
        }

        public TState CurrentState { get; private set; }

        /// <summary>
        /// Lookup order is the current state's table, then the default table by command, then the
        /// default table's Command.Error entry. If that last key is absent, the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public TState GetNext(Command command)
        {
            if (mTransitions.ContainsKey(CurrentState) && mTransitions[CurrentState].ContainsKey(command))
            {
                return mTransitions[CurrentState][command];
            }
            
            if (mDefaultTransitions.ContainsKey(command))
            {
                return mDefaultTransitions[command];
            }

            return mDefaultTransitions[Command.Error];
        }

        /// <summary>
        /// Runs inside a task, so CurrentState is read and changed when the task runs, not when
        /// MoveNext is called. If fromStates is given, the move happens only when the state at that
        /// moment is one of them; if it is empty, the move always happens. Example: MoveNext(c, A,
        /// B) while in state C changes nothing and raises no event.
        /// </summary>
        public void MoveNext(Command command, params TState[] fromStates)
        {
            mTaskFactory.StartNew(() =>
            {
                var state = CurrentState;
                var nextState = GetNext(command);
                if (!(fromStates.Length > 0 && !fromStates.Contains(state)))
                {
                    CurrentState = nextState;

                    Action<TState> action;
                    // A state's action is optional; it runs before StateChanged fires, so handlers
                    // see the state after its action has finished.
                    if (mActions.TryGetValue(nextState, out action) && action != null)
                    {
                        action(nextState);
                    }

                    mStateChanged(this, EventArgs.Empty);
                }
            });
        }
    }

    /// The SignalChannel class handles sending and receiving messages, retrying lost messages,
    /// re-ordering out-of-order messages and dropping duplicate messages. The next message in series
    /// is always returned to the caller. If the next message in series is not available, the caller
    /// is not notified of the message.
    public class SignalChannel
    {
        public delegate void MessageFailHandler(SignalMessage msg);
        public delegate void MessageReceiveHandler(SignalMessage msg);
        public event MessageFailHandler MessageSendFailed = (msg) => { };
        public event MessageReceiveHandler MessageReceived = (msg) => { };

        private IxveZa.IInstantMessagingService mImSvc;
        private SignalId mMyId;
        /// <summary>
        /// mSendSequenceNumber starts at 0 for the first message sent. mRecvSequenceNumber is the
        /// last number delivered; it defaults to -1, so the first incoming number expected is 0.
        /// </summary>
        private int mSendSequenceNumber;
        private int mRecvSequenceNumber;
        /// <summary>
        /// Holds messages that arrived ahead of the next expected number, kept sorted by sequence
        /// number.
        /// </summary>
        private SortedList<int, SignalMessage> mRecvBuffer;

        /// <summary>
        /// Setup messages (offer, answer, transport) get 14 resends and all others get 2, each
        /// after a wait of RETRY_INTERVAL milliseconds.
        /// </summary>
        private const int MAX_SETUP_RETRIES = 14;
        private const int MAX_OTHER_RETRIES = 2;
        private const int RETRY_INTERVAL    = 2000; // 2 seconds

        /// <summary>
        /// Messages sent but not yet acknowledged; HandleRetryDue is called when the head entry's
        /// wait has passed.
        /// </summary>
        RetryList mInFlightMessages;

        internal SignalChannel(IxveZa.IInstantMessagingService imsvc, SignalId myId, SignalId peerId, int recvSequenceNumber = -1)
        {
            mMyId = myId;
            PeerId = peerId;
            mRecvSequenceNumber = recvSequenceNumber;
            mRecvBuffer = new SortedList<int, SignalMessage>();
            mImSvc = imsvc;
            mInFlightMessages = new RetryList();
            mInFlightMessages.RetryDue += HandleRetryDue;
        }

        public SignalId PeerId { get; private set; }

        /// <summary>
        /// Runs from the RetryList timer. It resends to the recipient stored with the message and
        /// re-enqueues it at the back with a new deadline; once NumRetries reaches MaxRetries it
        /// raises MessageSendFailed instead. Example: a ringing message (MaxRetries 2) is sent
        /// once, resent at about 2 s and 4 s, then reported failed at about 6 s.
        /// </summary>
        void HandleRetryDue(object sender, Retry r)
        {
            if (r.NumRetries < r.MaxRetries)
            {
                // Send message
                SendMessage(mImSvc, mMyId, r.Recipient, r.Message);

                r.NumRetries ++;
                mInFlightMessages.Enqueue(r);
            }
            else
            {
                MessageSendFailed(r.Message);
            }
        }

        /// This method is called when a message is received. It ensures that messages
        /// processed and notified to the rest of the system in the right order. It can
        /// also invoke the callback with no messages in response to a single message if
        /// all the pending messages are then available in sequence.
        public void ReceiveMessage(SignalMessage msg)
        {
            // All ack messages are handled here.
            if (msg.Type == SignalMessage.MessageType.ack)
            {
                // Matched on OfferId and SequenceNumber; an ack that matches nothing in flight is
                // ignored.
                mInFlightMessages.Remove(msg);
                return;
            }

            // Drop all duplicate messages.
            if (msg.SequenceNumber <= mRecvSequenceNumber)
            {
                return;
            }

            // If a bye is received, remove all buffered messages and notify
            // callback.
            if (msg.Type == SignalMessage.MessageType.bye)
            {
                // A bye is delivered at once even if earlier numbers are missing. Moving
                // mRecvSequenceNumber to its number makes any later arrival with a lower or equal
                // number count as a duplicate.
                mRecvBuffer.Clear();
                mRecvSequenceNumber = msg.SequenceNumber;
                MessageReceived(msg);
            }
            else
            {
                // A resent copy of a message still waiting in the buffer takes its place.
                mRecvBuffer[msg.SequenceNumber] = msg;
                var expected = 1;
                // Takes buffer entries while their keys run consecutively from mRecvSequenceNumber
                // + 1, with expected rising once per key compared. ToList finishes before the loop
                // body runs, so the buffer is not changed during enumeration. Example: last
                // delivered 4 and buffer {5, 6, 8} delivers 5 and 6, and 8 waits for 7.
                foreach (var pair in mRecvBuffer.TakeWhile(p => p.Key.CompareTo(mRecvSequenceNumber + (expected++)) == 0).ToList())
                {
                    mRecvBuffer.Remove(pair.Key);
                    mRecvSequenceNumber++;
                    MessageReceived(pair.Value);
                }
            }
        }

        /// <summary>
        /// Numbers are assigned in call order starting at 0. The caller's message object itself is
        /// changed, and the same instance is kept for resends, so every copy carries the same
        /// number.
        /// </summary>
        public void SendMessage(SignalMessage msg)
        {
            // Assign a new sequence number to the message and update the next
            // sequence number.
            msg.SequenceNumber = mSendSequenceNumber++;

            // Actually send the message
            SendMessage(mImSvc, mMyId, PeerId, msg);

            // Ensure that every message that has been sent is properly acknowledged
            mInFlightMessages.Enqueue(PeerId, msg);
        }

        /// <summary>
        /// Any exception from building the endpoint, serializing or sending is caught and dropped,
        /// so a failed send shows up only as a missing ack, which the retry path handles.
        /// </summary>
        public static void SendMessage(IxveZa.IInstantMessagingService imSvc, SignalId myId, SignalId peerId, SignalMessage msg)
        {
            try
            {
                var ep = new SignalEndpoint(myId, peerId);

                var json = Newtonsoft.Json.JsonConvert.SerializeObject(msg);
                imSvc.Send(ep, new IxveZa.InstantMessage()
                {
                    Payload = json
                }, false);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Tracks one unacknowledged message; MaxRetries is fixed from the message type at
        /// creation, NumRetries is raised by HandleRetryDue, and RetryAt is set by
        /// RetryList.Enqueue.
        /// </summary>
        class Retry
        {
            public readonly SignalId Recipient;
            public readonly SignalMessage Message;
            public readonly int MaxRetries;
            public int NumRetries;
            public DateTime RetryAt;

            public Retry(SignalId recipient, SignalMessage msg)
            {
                Recipient = recipient;
                Message = msg;
                MaxRetries = msg.IsSetup() ? MAX_SETUP_RETRIES : MAX_OTHER_RETRIES;
            }
        }

        /// <summary>
        /// Every Enqueue sets a deadline RETRY_INTERVAL from now and appends at the end, so entries
        /// stay in deadline order. A single non-repeating timer is armed for the head only.
        /// </summary>
        class RetryList
        {
            // for thread safety, all operations on this linked list should lock on 'mList'
            LinkedList<Retry> mList;
            System.Timers.Timer mTimer;

            internal RetryList()
            {
                mList = new LinkedList<Retry>();
                mTimer = new System.Timers.Timer()
                {
                    AutoReset = false,
                    Enabled = false
                };
                mTimer.Elapsed += Timer_HandleElapsed;
            }

            public event EventHandler<Retry> RetryDue = (o, r) => { };
            public int Count { get { return mList.Count; } }

            public void Enqueue(SignalId recipient, SignalMessage msg)
            {
                Enqueue(new Retry(recipient, msg));
            }

            public void Enqueue(Retry retry)
            {
                retry.RetryAt = DateTime.UtcNow.AddMilliseconds(RETRY_INTERVAL);

                lock (mList)
                {
                    // A bye drops all other pending retries, so nothing sent before it is resent
                    // afterwards; this also happens when the bye itself is re-enqueued for a
                    // resend.
                    if (retry.Message.Type == SignalMessage.MessageType.bye) 
                    {
                        mList.Clear();
                    }
                    mList.AddLast(retry);
                    // The timer is armed only when the list goes from empty to one entry;
                    // otherwise it is already set for an earlier head.
                    if (mList.Count == 1)
                    {
                        SetTimer();
                    }
                }
            }

            /// <summary>
            /// Linear scan using ElementAt. Removing the head re-arms the timer for the new head,
            /// or disables it if the list is now empty. SetTimer's lock on mList is taken again by
            /// the same thread, which Monitor allows.
            /// </summary>
            public Retry Remove(SignalMessage ack)
            {
                lock (mList)
                {
                    for (int i = 0; i < mList.Count; i++)
                    {
                        var r = mList.ElementAt(i);
                        if (ack.OfferId == r.Message.OfferId && ack.SequenceNumber == r.Message.SequenceNumber)
                        {
                            mList.Remove(r);
                            if (i == 0) SetTimer();
                            return r;
                        }
                    }
                }
                return null;
            }

            Retry TakeFirstIfDue(DateTime now)
            {
                lock (mList)
                {
                    if (mList.Count > 0)
                    {
                        var r = mList.First.Value;
                        // An entry counts as due once now is less than 1 ms before RetryAt, so a
                        // timer that fires up to 1 ms early still takes it.
                        if (now.Subtract(r.RetryAt).TotalMilliseconds > -1)
                        {
                            mList.RemoveFirst();
                            return r;
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Points the single timer at the head's deadline, or disables it when the list is
            /// empty.
            /// </summary>
            void SetTimer()
            {
                lock (mList)
                {
                    if (mList.Count == 0)
                    {
                        mTimer.Enabled = false;
                        return;
                    }

                    var timeUntilRetry = mList.First.Value.RetryAt.Subtract(DateTime.UtcNow);
                    // System.Timers.Timer rejects an Interval of zero or less, so an overdue head
                    // uses 1 ms.
                    if (timeUntilRetry.CompareTo(TimeSpan.Zero) <= 0)
                    {
                        mTimer.Interval = 1;
                    }
                    else
                    {
                        mTimer.Interval = timeUntilRetry.TotalMilliseconds;
                    }

                    mTimer.Enabled = true;
                }
            }

            /// <summary>
            /// No SynchronizingObject is set, so this runs on a thread-pool thread. RetryDue is
            /// raised after the lock is released, and its handler, HandleRetryDue, calls Enqueue.
            /// </summary>
            void Timer_HandleElapsed(object sender, System.Timers.ElapsedEventArgs e)
            {
                var retry = TakeFirstIfDue(DateTime.UtcNow);

                // Important Note: Set the timer regardless of the if the item
                // was taken from the list
                SetTimer();

                // If there is no item due, then keep waking up until it is definite
                // that there is an item due.
                if (retry != null)
                {
                    RetryDue(this, retry);
                }
            }
        }
    }

    /// <summary>
    /// The topic is "/clem/voip/{sender}/{recipient}", built from the ToString output of the two
    /// ids. MatchesTopic and Parse accept it only if each id prints as one word character, a slash
    /// and digits, such as "/clem/voip/a/12/b/34".
    /// </summary>
    class SignalEndpoint : IxveZa.IInstantMessagingEndpoint
    {
        private const string GROUP_ID = "clem/voip";

        readonly static System.Text.RegularExpressions.Regex sRegex =
            new System.Text.RegularExpressions.Regex(@"^/clem/voip/(\w)/(\d+)/(\w)/(\d+)$");

        internal SignalEndpoint(SignalId sender, SignalId recipient)
        {
            Topic = String.Format("/{0}/{1}/{2}", GROUP_ID, sender, recipient);
        }

        public string Topic { get; private set; }

        /// <summary>
        /// Checks only the topic's shape, not whether it names this endpoint's sender and
        /// recipient.
        /// </summary>
        public bool MatchesTopic(string topic)
        {
            return sRegex.IsMatch(topic);
        }

        /// <summary>
        /// On failure both out ids are null; on success each id is rebuilt from its character group
        /// and its number group.
        /// </summary>
        public static bool Parse(string topic, out SignalId sender, out SignalId recipient)
        {
            var m = sRegex.Match(topic);
            if (!m.Success)
            {
                sender = null;
                recipient = null;
                return false;
            }

            sender = new SignalId(m.Groups[1].ToString(), m.Groups[2].ToString());
            recipient = new SignalId(m.Groups[3].ToString(), m.Groups[4].ToString());

            return true;
        }
    }

    public class IceCandidate
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "mid")]
        public string Mid;

        [Newtonsoft.Json.JsonProperty(PropertyName = "label")]
        public int Label;

        [Newtonsoft.Json.JsonProperty(PropertyName = "sdp")]
        public string Sdp;
    }

    public class PeerInfo
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "fn")]
        public string FirstName;

        [Newtonsoft.Json.JsonProperty(PropertyName = "ln")]
        public string LastName;

        [Newtonsoft.Json.JsonProperty(PropertyName = "em")]
        public string EmailAddress;
    }

    /// <summary>
    /// JSON shape of one signalling message. Fields with NullValueHandling.Ignore are left out when
    /// null, while seq, offerid, type and v are always written, with type written as its enum name.
    /// </summary>
    public class SignalMessage
    {
        public enum MessageType
        {
            offer,
            answer,
            ringing,
            transport,
            connected,
            bye,
            ack
        }

        public static class ByeReasons
        {
            public const string ok = "ok";
            public const string bad_quality = "bad-quality";
            public const string busy = "busy";
            public const string connection_error = "connection-error";
            public const string internal_error = "internal-error";
            public const string reject = "reject";
            public const string unknown_session = "unknown-session";
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "seq")]
        public int SequenceNumber;

        [Newtonsoft.Json.JsonProperty(PropertyName = "offerid")]
        public string OfferId;

        [Newtonsoft.Json.JsonProperty(PropertyName = "answerid", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string AnswerId;

        [Newtonsoft.Json.JsonProperty(PropertyName = "type"), Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public MessageType Type;

        [Newtonsoft.Json.JsonProperty(PropertyName = "peer", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public PeerInfo PeerInfo;

        [Newtonsoft.Json.JsonProperty(PropertyName = "conf_uid", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string ConfId;

        [Newtonsoft.Json.JsonProperty(PropertyName = "sdp", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Sdp;

        [Newtonsoft.Json.JsonProperty(PropertyName = "candidates", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public List<IceCandidate> Candidates;

        [Newtonsoft.Json.JsonProperty(PropertyName = "reason", NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        public string Reason;

        [Newtonsoft.Json.JsonProperty(PropertyName = "v")]
        public int Version = 1;

        /// <summary>
        /// Parsing ignores case. On failure TryParse leaves mt at its default, offer, so any
        /// unknown string maps to offer.
        /// </summary>
        public static MessageType MessageTypeFromString(string s)
        {
            MessageType mt;
            return Enum.TryParse<MessageType>(s, true, out mt) ? mt : mt;
        }

        /// <summary>
        /// Requires Version of at least 1 and a non-null OfferId; no other field is checked.
        /// </summary>
        public bool IsValid()
        {
            if (Version < 1 || OfferId == null)
            {
                return false;
            }
            return true;
        }

        public bool IsInformational()
        {
            switch (Type)
            {
                case MessageType.ringing:
                case MessageType.connected:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Setup types get MAX_SETUP_RETRIES resends in Retry instead of MAX_OTHER_RETRIES.
        /// </summary>
        public bool IsSetup()
        {
            switch (Type)
            {
                case MessageType.offer:
                case MessageType.answer:
                case MessageType.transport:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The ack copies OfferId and SequenceNumber, the pair RetryList.Remove matches on at the
        /// sender.
        /// </summary>
        public SignalMessage CreateAck()
        {
            return new SignalMessage()
            {
                Type = MessageType.ack,
                OfferId = OfferId,
                SequenceNumber = SequenceNumber
            };
        }
    }
}
