/*
 * Keeps the message list and read receipts for one conversation in step with the inbox service,
 * and supplies display text for chat screens. The constructor creates an empty receipt dictionary
 * and a message collection keyed by message Id, then calls Init. OnInit subscribes to inbox
 * new-message and refresh events, and subscribes to read receipts only once the instant messaging
 * service is Online. Messages enter the collection from the local cache, from paged server loads
 * and from pushed new messages. Most load paths set DoneLoadingMessages from the page size and
 * then call MarkLastReadTime to move the stored seen date forward. Read receipts are stored one
 * per employee under a lock and are passed on to weak subscribers through NewMessageRead.
 */
using Quavotix.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;


namespace IxveZa
{
    public class ChatViewModel : ViewModelBase
    {
        /// <summary>
        /// Page size for server loads. A page shorter than this is taken to mean there is no older
        /// history, and GetMessagesAsync never asks for fewer messages than this.
        /// </summary>
        const int nNumOfMessageForAGivenCall = 20;

        /// <summary>
        /// Selects which date bound GetMessagesAsync sends to the server. None means no
        /// date-bounded query is made, and the request falls through to the latest-N fetch.
        /// </summary>
        public enum DateSpec
        {
            None,
            BeforeEarliest,
            AfterLatest,
        };

        #region Events
        /// <summary>
        /// Subscribers are stored as WeakEventHandler wrappers, so this view model does not hold
        /// them by a strong reference. The lambda passed to Create removes a wrapper from
        /// mNewMessage, and remove looks up the wrapper that matches the original handler.
        /// </summary>
        public event EventHandler<ConversationMessageEventArgs> NewMessage {
            add {
                mNewMessage += WeakEventHandler<ConversationMessageEventArgs>.Create(value, h => mNewMessage -= h);
            }
            remove {
                mNewMessage -= WeakEventHandler<ConversationMessageEventArgs>.EventFindWeakHandler(mNewMessage, value);
            }
        }
        /// <summary>
        /// Uses the same weak-wrapper pattern as NewMessage, for read-receipt notifications raised
        /// by HandleNewReadReceipt.
        /// </summary>
        public event EventHandler<ConversationMessageReadEventArgs> NewMessageRead {
            add {
                mNewMessageRead += WeakEventHandler<ConversationMessageReadEventArgs>.Create(value, h => mNewMessageRead -= h);
            }
            remove {
                mNewMessageRead -= WeakEventHandler<ConversationMessageReadEventArgs>.EventFindWeakHandler(mNewMessageRead, value);
            }
        }
        #endregion

        /// <summary>
        /// Both stores start empty. The selector m =&gt; m.Id is the key the collection uses to
        /// tell messages apart, so a message that arrives again with the same Id is matched to the
        /// one already held.
        /// </summary>
        public ChatViewModel(IConversation conversation)
            : base(false)
        {
            Conversation = conversation;
            mReadReceipts = new Dictionary<string, ReadReceipt>(); 
            mMessageCollection = new UniqueCollection<string, ConversationMessageBase>(m => m.Id);

            Init();
        }

        #region Properties

        public IConversation Conversation { get; set; }
        /// <summary>
        /// The setter builds a new keyed collection from value instead of appending to the current
        /// one. Messages not in value are dropped, and references taken earlier through the getter
        /// still point at the old instance.
        /// </summary>
        IList<ConversationMessageBase> MessagesCollection
        {
            get
            {
                return mMessageCollection;
            }
            set
            {
                mMessageCollection = new UniqueCollection<string, ConversationMessageBase>(m => m.Id);
                mMessageCollection.AddRange(value);
            }
        }

        public ReadOnlyDictionary<string,ReadReceipt> GetCurrentReadReceiptsSafely()
        {
            // Returns a read-only copy taken under the lock, so later receipts don't change it.
            lock(mCacheTransactionLockForCurrentLastReadMessageCache)
            {
                return new ReadOnlyDictionary<string,ReadReceipt>(new Dictionary<string,ReadReceipt>(mReadReceipts));
            }
        }

        /// <summary>
        /// Looked up in the directory on every read. Returns null unless the conversation is a
        /// GroupConversation.
        /// </summary>
        public ClGroup Group
        {
            get
            {
                if (Conversation != null && Conversation is GroupConversation)
                {
                    return AppServices.DirectoryService.GetGroup((Conversation as GroupConversation).GroupId);
                }
                return null;
            }
        }

        /// <summary>
        /// Copies the collection with ToList, so a caller can enumerate the result while new
        /// messages are being added.
        /// </summary>
        public IReadOnlyList<ConversationMessageBase> ImmutableMessages
        {
            get
            {
                return new System.Collections.ObjectModel.ReadOnlyCollection<ConversationMessageBase>(mMessageCollection.ToList());
            }
        }

        /// <summary>
        /// The backing field starts true, so WeHaveAllMessagesLocally reports true until the first
        /// load replaces it.
        /// </summary>
        bool DoneLoadingMessages
        {
            get
            {
                return mDoneLoadingMessages;
            }
            set
            {
                mDoneLoadingMessages = value;
            }
        }

        #endregion

        #region ClServiceBase Implementation
        /// <summary>
        /// Read receipts are subscribed only when the IM service is already Online. Otherwise the
        /// subscription is deferred to HandleInstantMessagingServiceStateChanged.
        /// </summary>
        protected override void OnInit()
        {
            base.OnInit();

            AppServices.InboxService.NewMessages += HandleNewMessage;
            AppServices.InboxService.Refresh += HandleInboxRefresh;

            if (AppServices.InstantMessagingService.CurrentState != InstantMessagingServiceState.Online)
            {
                AppServices.InstantMessagingService.StateChange += HandleInstantMessagingServiceStateChanged;
            }
            else
            {
                AppServices.InboxService.SubscribeToReadReceipt(Conversation, HandleNewReadReceipt);
            }
        }

        /// <summary>
        /// Undoes every subscription made here or by the state handler. This includes StateChange,
        /// which may already have been removed when the service went Online.
        /// </summary>
        protected override void OnDeInit()
        {
            base.OnDeInit();
            AppServices.InboxService.NewMessages -= HandleNewMessage;
            AppServices.InboxService.Refresh -= HandleInboxRefresh;
            AppServices.InstantMessagingService.StateChange -= HandleInstantMessagingServiceStateChanged;
            AppServices.InboxService.UnsubscribeToReadReceipt(Conversation);
        }

        /// <summary>
        /// Acts once: it unsubscribes itself on the first Online state. The IsInitialized check
        /// stops a view model that has already been de-initialized from subscribing to receipts.
        /// </summary>
        void HandleInstantMessagingServiceStateChanged(object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
        {
            if (e.NewState == InstantMessagingServiceState.Online)
            {
                AppServices.InstantMessagingService.StateChange -= HandleInstantMessagingServiceStateChanged;

                if (IsInitialized)
                {
                    AppServices.InboxService.SubscribeToReadReceipt(Conversation, HandleNewReadReceipt);
                }
            }
        }
        #endregion

        #region Send Message Method
        /// <summary>
        /// The return value only shows whether scheduling threw. The send runs inside ClTask.Run
        /// and its outcome is not inspected. The continuation ignores t and then moves the seen
        /// date forward with an MQTT message.
        /// </summary>
        public bool SendLocation(double latitude, double longitude)
        {
            try
            {
                ClTask.Run(() => AppServices.InboxService.SendMessage(Conversation, latitude, longitude))
                    .ContinueWith(t => MarkLastReadTime(true));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Image or file variant of the send pattern described for SendLocation: fire the send,
        /// then mark the last read time.
        /// </summary>
        public bool SendMessage(string mimeType, string imageHash)
        {
            try
            {
                ClTask.Run(() => AppServices.InboxService.SendMessage(Conversation, mimeType, imageHash))
                    .ContinueWith(t => MarkLastReadTime(true));
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Text variant of the same send pattern. A true result means the task was started, not
        /// that the message was delivered.
        /// </summary>
        public bool SendMessage(string message)
        {
            try
            {
                ClTask.Run(() => AppServices.InboxService.SendMessage(Conversation, message))
                    .ContinueWith(t => MarkLastReadTime(true));
            }
            catch(Exception)
            {
                return false;
            }
            
            return true;
        }

        #endregion

        #region Get Messages

        /// <summary>
        /// Marks the cached message objects Delivered in place and returns them in a new list.
        /// mMessageCollection is left unchanged.
        /// </summary>
        public List<ConversationMessageBase> LoadAllCachedMessages()
        {
            var messages = AppServices.InboxService.GetCachedMessages(Conversation);
            MarkMessagesAsDelivered(messages);
            return new List<ConversationMessageBase>(messages.ToList());
        }

        /// <summary>
        /// Fetches up to numMessages messages before beforeDate and continues on the main thread
        /// scheduler. The done check uses the fixed page size, not numMessages. For example, asking
        /// for 50 and receiving 30 still leaves DoneLoadingMessages false.
        /// </summary>
        public Task<IList<ConversationMessageBase>> LoadMessagesAsyncFromServerMostRecentFromGivenDate(int numMessages, DateTime beforeDate)
        {
            return AppServices.InboxService.GetMessagesAsync(Conversation, numMessages,beforeDate, null).ContinueWith(
                t => {
                    if (!t.IsFaulted)
                    {
                        // Results are always added; only a short page marks the history as done.
                        if (t.Result.Count < nNumOfMessageForAGivenCall)
                        {
                            DoneLoadingMessages = true;
                        }
                        else
                        {
                            DoneLoadingMessages = false;
                        }
                        mMessageCollection.AddRange(t.Result);
                    }
                    MarkMessagesAsDelivered(t.Result);
                    return t.Result;
                }, AppServices.MainThreadScheduler
                );
                
        }
        /// <summary>
        /// Refreshes receipts from the cache first. Then it asks only for messages newer than the
        /// DateSent of the collection's last element, held in earliestDate. With an empty
        /// collection the bound stays null and the latest 20 messages are requested.
        /// </summary>
        public Task LoadMostRecentMessagesFromServerAndStoreInLocalCache()
        {
            SetupReadReceipts();
            // date on local message
            DateTime? earliestDate = null; ;
            if (mMessageCollection.Count > 0)
            {
                earliestDate = mMessageCollection.Last().DateSent;
            }

            return AppServices.InboxService.GetMessagesAsync(Conversation, nNumOfMessageForAGivenCall, null, earliestDate).ContinueWith(t =>
                    {
                        if(!t.IsFaulted)
                        {
                            if (t.Result.Count < nNumOfMessageForAGivenCall)
                            {
                                DoneLoadingMessages = true;
                            }
                            else
                            {
                                DoneLoadingMessages = false;
                            }
                            mMessageCollection.AddRange(t.Result);
                            MarkMessagesAsDelivered(t.Result);
                            MarkLastReadTime(true);
                        }
                    }, AppServices.MainThreadScheduler
            );
        }

        /// <summary>
        /// The count passed on is the current total plus numMessages. For example, with 40 held and
        /// the default 20, it asks for 60. If the cache already has 60 they are used; otherwise the
        /// server is asked for 60 messages before the first held message.
        /// </summary>
        public Task LoadMoreMessages(int numMessages = 20)
        {
            return GetMessagesAsync(mMessageCollection.Count + numMessages,
                forceFetchFromServer: false,
                dateSpec: DateSpec.BeforeEarliest);
        }

        /// <summary>
        /// Chooses one of three paths. It uses the cache when not forced and the cache is large
        /// enough. It makes a date-bounded server fetch when a DateSpec is given and messages are
        /// held. Otherwise it fetches the latest N from the server. The server paths rebuild the
        /// collection from the cache after the fetch.
        /// </summary>
        public Task GetMessagesAsync(int numMessages, bool forceFetchFromServer = false, DateSpec dateSpec = DateSpec.None)
        {
            // Raises small requests to the page size. For example, 5 becomes 20, while 60 stays
            // 60.
            numMessages = Math.Max(numMessages, nNumOfMessageForAGivenCall);

            var cachedMessages = AppServices.InboxService.GetCachedMessages(Conversation);

            Task resultTask;

            // Task Results:
            // Conversation should be initialized with N number of locally cached messages and in the Task callback after services 
            // primes returned values we update the MessageCollection

            // make sure this is fast, should only need to really pull from the cache 
            // if messages are available locally, use those instead 
            if (!forceFetchFromServer && cachedMessages.Count >= numMessages)
            {
                // The cached list replaces the collection through the setter, which rebuilds it,
                // and the seen date is then updated.
                resultTask = ClTask.Run(() =>
                    {
                        MessagesCollection = cachedMessages;
                        MarkLastReadTime(true);
                    });
            }
            
            // get the next set of messages (N before the earliest message to see if the server has older than we have)
            else if (dateSpec != DateSpec.None && mMessageCollection.Count > 0)
            {
                // This branch is reached when the cache is short or a fetch is forced, a date
                // direction was given, and the collection is not empty. The non-empty check keeps
                // the First and Last calls below from running on an empty collection.
                DateTime? optDateFrom = null;
                DateTime? optDateUntil = null;

                /// from: from this messages up until now.  
                /// until: from the beginning.  
                switch (dateSpec)
                {
                    // Takes the first element as the oldest held message and the last as the
                    // newest, so both bounds depend on the collection's order.
                    case DateSpec.BeforeEarliest:
                        optDateFrom = mMessageCollection.First().DateSent;
                        break;

                    case DateSpec.AfterLatest:
                        optDateUntil = mMessageCollection.Last().DateSent;
                        break;
                }

                resultTask = AppServices.InboxService.GetMessagesAsync(Conversation, numMessages, optDateFrom, optDateUntil).ContinueWith(
                    t =>
                    {
                        if (!t.IsFaulted)
                        {
                            // Server level detected that the amount of old messages returned from our query is less than # 
                            // we requested, meaning we're at the last page of messages
                            // Stop trying to load more messages beyond our end date
                            if (t.Result.Count < numMessages)
                            {
                                DoneLoadingMessages = true;
                            }
                            else
                            {
                                DoneLoadingMessages = false;
                            }

                            // Rebuilds the collection from the whole cache after the fetch instead
                            // of from t.Result, so what appears is whatever the cache holds at
                            // that moment.
                            MessagesCollection = AppServices.InboxService.GetCachedMessages(Conversation);

                            MarkLastReadTime(true);
                        }
                    }
                    );
            }
            else // force fetch from server latest N messages
            {
                // Sends no date bounds and requests the newest numMessages messages.
                resultTask = AppServices.InboxService.GetMessagesAsync(Conversation, numMessages).ContinueWith(
                        t =>
                        {
                            if (!t.IsFaulted)
                            {
                                if (t.Result.Count < numMessages)
                                {
                                    DoneLoadingMessages = true;
                                }
                                else
                                {
                                    DoneLoadingMessages = false;
                                }

                                MessagesCollection = AppServices.InboxService.GetCachedMessages(Conversation);

                                MarkLastReadTime(true);
                            }
                        }
                    );
            }

            // Runs right after the task is scheduled, so it marks the messages held at call time,
            // before any rebuild done inside the task.
            foreach (var message in mMessageCollection)
                message.ReceptionState = ConversationMessageReceptionState.Delivered;

            return resultTask;
        }

        
        #endregion

        #region Mark messages as seen

        /// <summary>
        /// Acts only when Conversation is a Conversation instance. If the conversation's last item
        /// date is later than the stored seen date and a last message exists, that message is
        /// recorded as seen. For example, a last item at 10:05 with seen at 10:00 calls
        /// SetDateSeen; equal times do not.
        /// </summary>
        public void MarkLastReadTime(bool sendMqttMessage = true)
        {
            bool cancelUsingMessages = false;
            if (Conversation != null && (Conversation as Conversation) != null)
            {
                if (!cancelUsingMessages || mMessageCollection.Count == 0)
                {
                    var peerReadDate = (Conversation as Conversation).GetLastItemDate();
                    var mostRecentMessageSent = AppServices.InboxService.GetDateSeen(Conversation);
                    if (peerReadDate > mostRecentMessageSent && Conversation.LastMessage != null)
                    {
                        AppServices.InboxService.SetDateSeen(Conversation, Conversation.LastMessage, sendMqttMessage);
                    }
                }
                else
                {
                    var message = mMessageCollection.OrderByDescending(m => m.DateSent).First();
                    MarkLastReadTime(message);
                }
            }
        }

        /// <summary>
        /// Moves the seen date forward only, and always sends the MQTT message. An older or equal
        /// DateSent is ignored.
        /// </summary>
        public void MarkLastReadTime(ConversationMessageBase mostRecentMessage)
        {
            var mostRecentMessageSent = AppServices.InboxService.GetDateSeen(Conversation);
            if (mostRecentMessage.DateSent > mostRecentMessageSent)
            {
                AppServices.InboxService.SetDateSeen(Conversation, mostRecentMessage, true);
            }
        }
        #endregion

        #region Get Message Helper Functions

        /// <summary>
        /// A negative index, such as -1 from GetLastMessage on an empty collection, passes the
        /// upper-bound check and is left to the indexer. Any exception is logged, and null is
        /// returned.
        /// </summary>
        public ConversationMessageBase GetMessageAtIndex(int index)
        {
            try
            {
                if (index < mMessageCollection.Count)
                {
                    return mMessageCollection[index];
                }

                return null;
            }
            catch (Exception)
            {
                AppServices.Log.Error(LogCategory.Conv, "Unable to get message at index");
                return null;
            }
        }

        /// <summary>
        /// Reflects only the page-size check of the most recent completed load.
        /// </summary>
        public bool WeHaveAllMessagesLocally()
        {
            return DoneLoadingMessages;
        }
        #endregion

        #region Get Message Properties Helper Functions       

        public ConversationMessageBase GetLastMessage()
        {
            return GetMessageAtIndex(mMessageCollection.Count - 1);
        }

        public int NumberOfMessages()
        {
            return mMessageCollection.Count;
        }
        #endregion

        #region HandleReadReceipt

        /// <summary>
        /// Keeps one receipt per employee by replacing the entry under the employee id string. A
        /// null receipt changes nothing but is still passed on. The event is raised after the lock
        /// is released.
        /// </summary>
        void HandleNewReadReceipt(ConversationMessageReadEventArgs evt)
        {
            lock (mCacheTransactionLockForCurrentLastReadMessageCache)
            {
                if (evt.NewReadReceipt != null)
                {
                    mReadReceipts.Remove(evt.NewReadReceipt.EmployeeId.ToString());
                    mReadReceipts.Add(evt.NewReadReceipt.EmployeeId.ToString(), evt.NewReadReceipt);
                }
            }

            mNewMessageRead(this, evt);
        }

        /// <summary>
        /// Merges cached receipts with the same replace-per-employee rule. The service call happens
        /// before the lock is taken.
        /// </summary>
        public void SetupReadReceipts()
        {
            IList<ReadReceipt> messages = AppServices.InboxService.GetCachedMessageReads(Conversation);
            lock (mCacheTransactionLockForCurrentLastReadMessageCache)
            {
                foreach(var message in messages)
                {
                    mReadReceipts.Remove(message.EmployeeId.ToString());
                    mReadReceipts.Add(message.EmployeeId.ToString(), message);
                }
            }
        }

        /// <summary>
        /// Returns receipts whose MessageId is exactly this message, leaving out the current user.
        /// Because each employee has only their latest receipt, someone who has read a later
        /// message does not appear for earlier ones.
        /// </summary>
        public List<ReadReceipt> GetReadReceipts(ConversationMessageBase message)
        {
            var currentUserId = AppServices.DirectoryService.GetSelf().Id;
            lock (mCacheTransactionLockForCurrentLastReadMessageCache)
            {
                return mReadReceipts.Where(p => p.Value.MessageId == message.Id && p.Value.EmployeeId != currentUserId).Select(p => p.Value).ToList();
            }
        }

        #endregion

        #region handle new message

        /// <summary>
        /// Ignores pushes for other conversations and empty pushes. A single message that is
        /// already held, such as the server echo of one sent here, is marked Delivered before the
        /// batch is added and listeners are told.
        /// </summary>
        void HandleNewMessage(object sender, ConversationMessageEventArgs e)
        {
            // not our conversation? stop it
            if (e.Conversation.Id != Conversation.Id)
            {
                return;
            }

            var messages = e.NewMessages;
            if (messages == null || messages.Count == 0)
            {
                return;
            }    

            if (messages.Count == 1 && mMessageCollection.Contains(messages[0]))
            {
                messages[0].ReceptionState = ConversationMessageReceptionState.Delivered;
            }
            
            mMessageCollection.AddRange(messages);

            mNewMessage(this, e);
        }

        /// <summary>
        /// The refreshed object replaces Conversation after the comparison, so the old ReaderInfo
        /// is read first. The seen date is then re-recorded without an MQTT message.
        /// </summary>
        void HandleInboxRefresh(object sender, EventArgs e)
        {
            if (Conversation != null)
            {
                var refreshedConversation = AppServices.InboxService.GetConversation(Conversation.Id);

                // True when the refreshed read date is earlier than our local one, meaning we read
                // further than the server knows; without local reader info we read nothing yet.
                var moreRecentlyReadByUs = refreshedConversation.ReaderInfo != null && Conversation.ReaderInfo != null && refreshedConversation.ReaderInfo.DateRead < Conversation.ReaderInfo.DateRead;

                Conversation = refreshedConversation;

                if (moreRecentlyReadByUs)
                {
                    MarkLastReadTime(false);
                }
            }
        }
        #endregion

        #region Utility

        /// <summary>
        /// In private conversations the call direction comes from comparing the log author with the
        /// user's own id as a string. Any other conversation type counts as a group call.
        /// </summary>
        public static TypeOfConferenceCall GetTypeOfConferencCall(Conversation conversation, SystemConfMessage logMessage)
        {
            int ownUserId = AppServices.DirectoryService.GetSelf().Id;

            if (conversation is PrivateConversation)
            {
                if (logMessage.AuthorId == ownUserId.ToString())
                {
                    return TypeOfConferenceCall.OutboundCall;
                }
                else
                {
                    return TypeOfConferenceCall.InboundCall;
                }
            }
            else
            {
                return TypeOfConferenceCall.GroupCall;
            }
        }

        /// <summary>
        /// Each case asks the localizer for a keyed text, with an English format string as the
        /// fallback. Enum values without a case return an empty string.
        /// </summary>
        public static string TextOfConferenceCallLog(TypeOfConferenceCall typeOfConferenceCall, Conversation conversation, SystemConfMessage logMessage)
        {
            string duration = GetConfCallLogDuration(logMessage);
            int ownUserId = AppServices.DirectoryService.GetSelf().Id;
            ILocalizationService localizeService = AppServices.LocalizationService;
            string text = "";

            switch(typeOfConferenceCall)
            {
                case TypeOfConferenceCall.GroupCall:
                    int groupId = ((GroupConversation)conversation).GroupId;
                    text = localizeService.Localize("conferenceCall_LogText", new string[]{ duration }, string.Format("Conference Call, {0}", duration));
                break;

                case TypeOfConferenceCall.InboundCall:
                    int peerId = (conversation as PrivateConversation).PeerId;
                    string name = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(peerId).GetDisplayName(ClPersonNameFormat.First);
                    text = localizeService.Localize("callIncoming_LogText", new string[] { name, duration }, string.Format("{0} called you, {1}", name, duration));
                break;            

                case TypeOfConferenceCall.OutboundCall:
                    peerId = (conversation as PrivateConversation).PeerId;
                    name = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(peerId).GetDisplayName(ClPersonNameFormat.First);
                    text = localizeService.Localize("callOutgoing_LogText", new string[] { name, duration }, string.Format("You called {0}, {1}", name, duration));
                break;            
            }

            return text;
        }

        /// <summary>
        /// The explicit TimeSpan cast converts the result of EndTime minus StartTime before it is
        /// formatted.
        /// </summary>
        public static string GetConfCallLogDuration(SystemConfMessage logMessage)
        {
            TimeSpan durationTS = (TimeSpan) (logMessage.EndTime - logMessage.StartTime);
            return durationTS.TimeSpanToPrettyDurationString();
        }

        /// <summary>
        /// Groups messages by local short date and maps the list index of each day's first message
        /// to a label relative to today. For example, [A day1, B day1, C day2] gives {0: day1
        /// label, 2: day2 label}. Each date string is parsed back with TryParse using the current
        /// culture.
        /// </summary>
        public static Dictionary<int,string> GetIndexAndDateStrings(List<ConversationMessageBase> list)
        {        
            Dictionary<int, string> indexAndDateDict = new Dictionary<int, string>() { };
            var uniqueDates = GetUniqueDaysInShortFormat(list, bAscending: true);
            var messates = createBagForDates(uniqueDates);
            foreach (var message in list)
            {
                messates[message.DateSent.ToLocalTime().ToShortDateString()].Add(message);
            }
            
            foreach (var entry in messates.Keys)
            {
                if (messates[entry].Count == 0)
                {
                    throw new ArgumentException("Dates must have more than zero conversation messages associated with them.");
                }
            }

            List<ConversationMessageBase> conList;
            var snapShotOfList = new List<ConversationMessageBase>(list);
            foreach (var date in messates.Keys)
            {
                conList = messates[date];
                DateTime dateTimeResult;
                DateTime.TryParse(date, out dateTimeResult);
                indexAndDateDict.Add(snapShotOfList.IndexOf(conList[0]), DateTime_PrettyPrint.DateFormattedRelativeToToday(dateTimeResult));
            }
            return indexAndDateDict;
        }

        // returns the short form for dates {1/6}
        static List<string> GetUniqueDaysInShortFormat(List<ConversationMessageBase> list, bool bAscending = true)
        {
            // Dates come out in the order they first appear in list, because the check before each
            // add skips dates already seen.
            var uniqueShortDates = new List<string>();

            foreach (var message in list)
            {
                if (uniqueShortDates.Contains(message.DateSent.ToLocalTime().ToShortDateString()))
                {
                    continue;
                }
                uniqueShortDates.Add(message.DateSent.ToLocalTime().ToShortDateString());
            }
            return uniqueShortDates;
        }

        /// <summary>
        /// Creates one empty list per date string. The input comes from GetUniqueDaysInShortFormat,
        /// so the keys are distinct.
        /// </summary>
        static Dictionary<string, List<ConversationMessageBase>> createBagForDates(List<string> uniqueDates)
        {
            Dictionary<string, List<ConversationMessageBase>> bag = new Dictionary<string, List<ConversationMessageBase>>();
            foreach (var date in uniqueDates)
            {
                bag.Add(date, new List<ConversationMessageBase>());
            }
            return bag;
        }
        /// <summary>
        /// Compares conversation Ids. It returns true when viewModel belongs to a different
        /// conversation.
        /// </summary>
        public bool DidViewModelChange(ChatViewModel viewModel)
        {
            return (this == null) || (this != null && (Conversation.Id != viewModel.Conversation.Id));
        }

        /// <summary>
        /// Scans the held messages for a group-creation system message. Calling it with a non-group
        /// conversation throws.
        /// </summary>
        public bool HasGroupCreatedMetadata()
        {
            if (Conversation is GroupConversation)
            {
                foreach (var message in MessagesCollection)
                {
                    if (SystemGroupMessage.IsCreateType(message))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                throw new Exception("Must call only with a group conversation");
            }
        }
        #endregion

        #region Private Implementation

        /// <summary>
        /// Changes the shared message objects in place, so the same instances held in the cache see
        /// the Delivered state.
        /// </summary>
        void MarkMessagesAsDelivered(IList<ConversationMessageBase> messagesToMark)
        {
            foreach (var message in messagesToMark)
                message.ReceptionState = ConversationMessageReceptionState.Delivered;
        }

        #endregion

        #region Display

        /// <summary>
        /// Adds the author's name for every user-compatible message whatever the conversation type,
        /// whereas StringForChat does so only in groups.
        /// </summary>
        public static string StringForNotification(ConversationMessageBase message)
        {
            if (UserMessageShell.IsUserCompatibleType(message))
            {                
                return ChatMessageWithName(message);
            }
            else
            {
                return message.GetText() ?? string.Empty;
            }
        }

        public static string StringForChat(ConversationMessageBase message)
        {
            if (message.Conversation is GroupConversation && UserMessageShell.IsUserCompatibleType(message))
            {                
                return ChatMessageWithName(message);
            }
            else
            {
                return message.GetText() ?? string.Empty;
            }
        }

        /// <summary>
        /// An author Id of 0 is treated as unknown and gives the plain text. The current user is
        /// shown as "You", and anyone else as first name plus last initial.
        /// </summary>
        static string ChatMessageWithName(ConversationMessageBase message)
        {
            var author = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(message.AuthorId);
            if (author.Id != 0)
            {
                var nameFormat = ClPersonNameFormat.FirstLastInitial;

                string name;
                if (author == AppServices.DirectoryService.GetSelf())
                {
                    name = "You";
                }
                else
                {
                    name = author.GetDisplayName(nameFormat, false);
                }
                
                return string.Format("{0}: {1}", name, message.GetText());
            }
            else
            {
                return message.GetText() ?? string.Empty;
            }
        }

        #endregion

        
        #region Private Members

        /// <summary>
        /// Keyed by employee id string. Every access goes through the lock field below.
        /// </summary>
        Dictionary<string, ReadReceipt> mReadReceipts;

        object mCacheTransactionLockForCurrentLastReadMessageCache = new object();

        UniqueCollection<string, ConversationMessageBase> mMessageCollection ;
        bool mDoneLoadingMessages = true;

        /// <summary>
        /// No-op initial delegates let the handlers raise these events without a null check.
        /// </summary>
        EventHandler<ConversationMessageEventArgs> mNewMessage = (a,b) => {};
        EventHandler<ConversationMessageReadEventArgs> mNewMessageRead = (a,b) => {};
        #endregion
    }
}
