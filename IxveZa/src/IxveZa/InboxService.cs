/*
 * Keeps the signed-in user's inbox in an in-memory InboxData snapshot: conversations, conference
 * log and VoIP call logs. Init fills the snapshot from the per-user inbox.json cache, and
 * GetData(true) later replaces it with data from the backend's /v2/inbox. Most readers take the
 * snapshot from GetData and lock on it while querying it. Live traffic arrives through one
 * catch-all subscription to a conversation endpoint and a conference endpoint. Conversation
 * messages then pass through ProcessMessage, which decrypts them, caches them, updates counters
 * and raises NewMessages. State events of the app, auth, directory and IM services drive Init,
 * ManageServiceState and SubscribeAndRefresh, and RefreshAsync blocks until Init has signalled
 * mInitializedEvent.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace IxveZa {
	/// <summary>
	/// Service state moves through Uninitialized, Initialized, LoadedFromCache and Loaded via
	/// SetNewState. HasData counts the last two states as having data.
	/// </summary>
	public class InboxService : ClServiceBase<InboxServiceState>, IInboxService {
		/// <summary>
		/// Each subscriber is wrapped by WeakEventHandler.Create, which is given a callback that
		/// removes the wrapper from conferenceUpdateEvent. Removal finds the wrapper again from the
		/// original handler through EventFindWeakHandler.
		/// </summary>
		public event EventHandler<VoipConferenceChangeEventArgs> ConferenceUpdate {
			add { conferenceUpdateEvent += WeakEventHandler<VoipConferenceChangeEventArgs>.Create(value, h => conferenceUpdateEvent -= h); }
			remove { conferenceUpdateEvent -= WeakEventHandler<VoipConferenceChangeEventArgs>.EventFindWeakHandler(conferenceUpdateEvent, value); }
		}
		/// <summary>
		/// Backing delegate for ConferenceUpdate. Raisers copy it into a local before the null
		/// check, so a concurrent unsubscribe cannot clear it between the check and the call.
		/// </summary>
		public EventHandler<VoipConferenceChangeEventArgs> conferenceUpdateEvent;

		/// <summary>
		/// Returns null for anything but a GroupConversation, or when no snapshot exists yet.
		/// Otherwise it returns the group's conference with the latest StartTime, so of two
		/// conferences for the group the later-started one wins; none gives null.
		/// </summary>
		public VoipConference GetLastConference(IConversation conv) {
			var groupConv = conv as GroupConversation;
			if (groupConv == null) {
				return null;
			}

			var data = GetData();
			if (data == null) {
				return null;
			}

			// The lock is on the snapshot object itself, the same lock the conference handler
			// holds while UpdateConference changes the dictionary.
			lock (data) {
				return data.Conferences
					.Select(entry => entry.Value)
					.Where(c => c.GroupId == groupConv.GroupId)
					.OrderByDescending(c => c.StartTime)
					.FirstOrDefault();
			}
		}

		/// <summary>
		/// ToList copies the values while the lock is held, so the caller gets a separate list that
		/// later additions to the dictionary do not change.
		/// </summary>
		public IEnumerable<VoipConference> GetConferenceCallLog() {
			var data = GetData();
			if (data == null) {
				return null;
			}

			lock (data) {
				return data.Conferences.Select(pair => pair.Value).ToList();
			}
		}

		/// <summary>
		/// The blocking backend request runs inside ClTask.Run, and the task's result is the URL
		/// field of the returned recording data.
		/// </summary>
		public Task<string> GetConferenceAudio(string uid) {
			return ClTask.Run(() => {
				var resp = backendClient.Get<BackendResponse<BackendVoipConferenceRecordingResult>>(
					authService.User,
					"/v1/conferences/recording/" + uid,
					null);
				return resp.Data.URL;
			});
		}

		public Task<VoipConference> GetConferenceAsync(string uid) {
			return GetConferenceAsyncImpl(uid);
		}

		private Task<VoipConference> GetConferenceAsyncImpl(string uid) {
			return ClTask.Run(() => {
				return GetConferenceImpl(uid);
			});
		}

		/// <summary>
		/// Answers from the local snapshot first and asks the backend's /v1/conferences/uid
		/// endpoint only when the uid is not there. It returns null without any request when no
		/// snapshot exists yet. The call is synchronous and is also used from the refresh
		/// continuation.
		/// </summary>
		private VoipConference GetConferenceImpl(string uid) {
			var localData = GetData();
			if (localData == null) {
				return null;
			}

			VoipConference info = null;
			lock (localData) {
				// info stays null when the uid is absent, which sends control on to the backend
				// request below.
				if (localData.Conferences.ContainsKey(uid)) {
					localData.Conferences.TryGetValue(uid, out info);
				}
			}
			if (info != null) {
				return info;
			}

			// The conference fetched here is not added to the snapshot, so a later call for the
			// same uid asks the backend again.
			var resp = backendClient.Get<BackendResponse<BackendVoipConferenceResult>>(
				authService.User,
				"/v1/conferences/uid/" + uid,
				null);
			return resp.Data.Conference;
		}

		/// <summary>
		/// Handles messages on the conference endpoint. An empty payload is ignored. Otherwise the
		/// parsed event's conference is merged into the snapshot under its lock, and
		/// ConferenceUpdate fires only when UpdateConference returns true.
		/// </summary>
		private void HandleConferenceCatchAllMessage(object sender, InstantMessagingEventArgs e) {
			if (string.IsNullOrEmpty(e.Message.Payload)) {
				return;
			}

			var confEvent = VoipConferenceEvent.FromMessage(e.Message);
			var localData = GetData();
			if (localData == null) {
				return;
			}

			var updatedConference = false;
			lock (localData) {
				updatedConference = localData.UpdateConference(confEvent.Conference);
			}

			if (updatedConference) {
				var conferenceUpdated = conferenceUpdateEvent;
				if (null != conferenceUpdated) {
					// Subscribers are invoked on a background task, not on the thread that
					// received the IM message.
					ClTask.Run(() => {
						conferenceUpdated(this, new VoipConferenceChangeEventArgs(confEvent));
					});
				}
			}
		}

		/// <summary>
		/// Handles the conference update from inbox refresh. This is
		/// more of a temporary work-around as there are some events
		/// that we are not getting from the catch-all messages:
		/// - user leaving normally
		/// - user crashing or disconnecting (xmpp disconnect)
		/// - host leaving normally
		/// - host crashing or diconnecting (xmpp disconnect)
		/// This will look for conferences which exist in the inbox
		/// manager. If we are already in a conference call, we'll
		/// update the conference members.
		/// </summary>
		private void HandleConferenceUpdateFromInboxRefresh() {
			// Runs after each successful RefreshAsync. When GetCurrent returns null, the call
			// remembered on entering background stands in, as the comment on the cache field
			// describes.
			var currentConf = AppServices.VoipConferenceService.GetCurrent();

			// Reset the background state to the current state
			if (currentConf == null && mVoipConferenceCallCacheDuringBackgroundMode != null) {
				currentConf = mVoipConferenceCallCacheDuringBackgroundMode;
			}

			if (currentConf != null) {
				// Looks the conference up again through GetConferenceImpl. That call reads the
				// snapshot the refresh just loaded and falls back to the backend only for a uid
				// the snapshot lacks.
				var newConference = GetConferenceImpl(currentConf.Conference.UniqueId);
				var conferenceUpdated = conferenceUpdateEvent;
				if (null != conferenceUpdated) {
					ClTask.Run(() => {
						VoipConferenceEvent eventMessage = new VoipConferenceEvent();
						eventMessage.Conference = newConference;
						eventMessage.EventType = VoipConferenceEventType.Refresh;
						// An empty participant list turns the Refresh event into Finished. For
						// example, a conference whose last member left while the app was in the
						// background is reported as finished. Finishing also drops the background
						// cache, so later refreshes stop reporting that call.
						if (newConference.CurrentParticipants.Count == 0) {
							eventMessage.EventType = VoipConferenceEventType.Finished;
							// Once it's finished, clear the current conference from the background cache
							if (mVoipConferenceCallCacheDuringBackgroundMode != null) {
								mVoipConferenceCallCacheDuringBackgroundMode = null;
							}
						}

						conferenceUpdated(this, new VoipConferenceChangeEventArgs(eventMessage));
					});
				}
			}
		}

		/// <summary>
		/// Raised by ProcessMessage for received messages and by LoadPendingMessage for messages
		/// being sent. In both cases the list holds a single message and the event runs on a
		/// background task.
		/// </summary>
		public event EventHandler<ConversationMessageEventArgs> NewMessages {
			add { newMessagesEvent += WeakEventHandler<ConversationMessageEventArgs>.Create(value, h => newMessagesEvent -= h); }
			remove { newMessagesEvent -= WeakEventHandler<ConversationMessageEventArgs>.EventFindWeakHandler(newMessagesEvent, value); }
		}

		private EventHandler<ConversationMessageEventArgs> newMessagesEvent;

		/// <summary>
		/// Per-conversation store of messages and read receipts. It backs paging boundaries, the
		/// duplicate check in ProcessMessage, and receipt comparison.
		/// </summary>
		private readonly ConversationMessageCache mMessageCache;
		/// <summary>
		/// Holds the processed, decrypted last message of each conversation, so reloading the inbox
		/// skips ProcessMessage for a last message already handled.
		/// </summary>
		private readonly ConversationLastMessageCache mLastMessageCache;
		/// <summary>
		/// Messages that arrived for a conversation id not yet in the snapshot, with the id as
		/// value. The dictionary is locked on itself, and ResolveMessages drains it after each
		/// backend load.
		/// </summary>
		private readonly Dictionary<ConversationMessageBase, string> unresolvedMessages = new Dictionary<ConversationMessageBase, string>();

		/// <summary>
		/// Guards Init's one-time setup, the replacement of serviceData in GetData, and group
		/// conversations added by HandleAfterGroupUpdate.
		/// </summary>
		private readonly object sync = new object();
		/// <summary>
		/// The raw /v2/inbox JSON is stored under this name per user and read back by Init.
		/// </summary>
		private const string CacheFileName = "inbox.json";

		private IAuthenticationService authService;
		private IDirectoryService dirService;
		private IInstantMessagingService imService;
		private IBackendClient backendClient;

		/// <summary>
		/// Current snapshot, null until Init loads the cache or GetData(true) loads from the
		/// backend. A refresh replaces the whole object, so a reader still holding the old instance
		/// keeps working on it.
		/// </summary>
		private InboxData serviceData;

		private ConversationEndpoint mConversationEndpoint;
		private VoipConferenceEndpoint mVoipConferenceEndpoint;
		/// <summary>
		/// Set at the end of Init and cleared by Deinit. While it is false, GetData skips backend
		/// loads and ManageServiceState does nothing.
		/// </summary>
		private bool initialized;
		/// <summary>
		/// True while the catch-all subscription to both endpoints is active. SetupCatchAllAsync
		/// sets it and entering background clears it.
		/// </summary>
		private bool subscribed;
		/// <summary>
		/// Set when the subscription or the group set changed. It stays set until a refresh
		/// completes without faulting, so a failed refresh is retried on the next
		/// SubscribeAndRefresh.
		/// </summary>
		private bool mRefreshNeeded;
		/// <summary>
		/// The refresh currently in flight, if any. RefreshAsync installs it with an atomic
		/// compare-exchange, and its first continuation clears it.
		/// </summary>
		private Task mRefreshTask;
		/// <summary>
		/// Concurrency of one: subscription setup and the refresh bookkeeping continuations on this
		/// scheduler run one at a time.
		/// </summary>
		private LimitedConcurrencyTaskFactory mTaskFactory = new LimitedConcurrencyTaskFactory(1);
		/// <summary>
		/// Unsignalled until Init completes and reset by Deinit. Refresh tasks block on it, so a
		/// refresh requested before Init waits rather than loading nothing.
		/// </summary>
		private ManualResetEvent mInitializedEvent = new ManualResetEvent(false);
		/// <summary>
		/// Group ids the user belonged to at the last subscription setup. Any difference from the
		/// directory's current list triggers a refresh.
		/// </summary>
		private HashSet<int> mGroups = new HashSet<int>();
		/// <summary>
		/// Encrypts outbound message JSON in SendMessage and decrypts incoming user shells in
		/// ProcessMessage.
		/// </summary>
		private MessageEncryptionHelper mKeyCache;

		// This class is being used for determining the current conference (See HandleConferenceUpdateFromInboxRefresh/GetCurrent())
		// However because of xmpp catchup, leavings could be missed while the application is in the background. When this class is
		// brought to the foreground again, calculating the current conference doesn't take into account the background time period.
		// So these invites/leavings don't get sent to the conference UI.
		// To work around this, we cache the current conference through private member variables of the InboxService when we are in the
		// background. When sent to the foreground again, the GetCurrent function can use this cached value to account for the background time.
		private VoipConferenceCall mVoipConferenceCallCacheDuringBackgroundMode = null;

		private event EventHandler<System.EventArgs> refreshEvent;
		/// <summary>
		/// Only one conversation's read receipts are followed at a time. These two fields hold that
		/// conversation and the callback that receives its receipt changes.
		/// </summary>
		private Action<ConversationMessageReadEventArgs> mReadReceiptCallback = null;
		private IConversation mCurrentReadReceiptConversation = null;

		/// <summary>
		/// Hooks the state events of the app, auth, directory and IM services first, then tries
		/// Init and ManageServiceState on a background task. If dependencies are not ready yet,
		/// those later state events retry both calls.
		/// </summary>
		public InboxService(
			IAuthenticationService authService,
			IDirectoryService dirService,
			IInstantMessagingService imService,
			IBackendClient backendClient) {
			this.authService = authService;
			this.dirService = dirService;
			this.imService = imService;
			this.backendClient = backendClient;

			AppServices.AppStateService.StateChange += HandleAppStateChange;
			this.authService.StateChange += HandleAuthStateChange;
			this.dirService.StateChange += HandleDirStateChange;
			this.imService.StateChange += HandleImServiceStateChange;
			this.dirService.DataRefresh += HandleDirServiceDataRefresh;

			this.dirService.AfterGroupUpdate += HandleAfterGroupUpdate;

			mMessageCache = new ConversationMessageCache();
			mLastMessageCache = new ConversationLastMessageCache();
			mKeyCache = new MessageEncryptionHelper(authService, backendClient);

			ClTask.Run(() => {
				Init();
				ManageServiceState();
			});
		}

		/// <summary>
		/// Looks the id up in the current snapshot. The result is null when either the snapshot or
		/// the conversation is missing.
		/// </summary>
		public Conversation GetConversation(string conversationId) {
			var localData = GetData();
			if (localData == null) {
				return null;
			}

			lock (localData) {
				return localData.Conversations.GetByKey(conversationId);
			}
		}

		/// <summary>
		/// Linear scan of the snapshot. If several conversations share an access code, the first
		/// one in collection order is returned.
		/// </summary>
		public Conversation GetConversationFromAccessCode(string accessCode) {
			var localData = GetData();
			if (localData == null) {
				return null;
			}

			lock (localData) {
				return localData.Conversations.FirstOrDefault(c => c.ConferenceAccessCode == accessCode);
			}
		}

		/// <summary>
		/// Returns a copy taken under the lock, so callers can enumerate it while refreshes and new
		/// conversations change the snapshot.
		/// </summary>
		public IEnumerable<Conversation> GetConversations() {
			var localData = GetData();
			if (localData == null) {
				return null;
			}

			lock (localData) {
				return new List<Conversation>(localData.Conversations);
			}
		}


		/// <summary>
		/// Linear scan over private conversations for one whose peer is this employee. A null peer
		/// or a missing snapshot yields false.
		/// </summary>
		public bool PrivateConversationExists(ClEmployee peer) {
			if (peer == null) {
				return false;
			}

			var localData = GetData();
			if (localData == null) {
				return false;
			}

			var res = localData.Conversations
				.Where(c => c is PrivateConversation)
				.Cast<PrivateConversation>()
				.FirstOrDefault(pc => pc.PeerId == peer.Id);

			return (res != null);
		}

		/// <summary>
		/// Same scan as PrivateConversationExists, but over group conversations matched by group
		/// id.
		/// </summary>
		public bool GroupConversationExists(ClGroup group) {
			if (group == null) {
				return false;
			}

			var localData = GetData();
			if (localData == null) {
				return false;
			}

			var res = localData.Conversations
				.Where(c => c is GroupConversation)
				.Cast<GroupConversation>()
				.FirstOrDefault(gc => gc.GroupId == group.Id);

			return (res != null);
		}

		/// <summary>
		/// Returns the existing private conversation with this peer when the snapshot has one.
		/// Otherwise it posts a new one to /v1/conversations, stores the backend's version in the
		/// snapshot and raises Refresh. The call blocks; CreatePrivateConversationAsync runs it on
		/// a task.
		/// </summary>
		public PrivateConversation CreatePrivateConversation(ClEmployee peer) {
			// A device contact is replaced by its Copy; afterwards only its Id is read.
			if (peer is ClDeviceContact) {
				peer = peer.Copy();
			}

			var localData = GetData();
			if (localData == null) {
				return null;
			}

			var pc = localData.Conversations
				.Where(c => c is PrivateConversation)
				.Cast<PrivateConversation>()
				.FirstOrDefault(c => c.PeerId == peer.Id);
			if (pc != null) {
				return pc;
			}

			pc = new PrivateConversation {
				EmployeeId = this.dirService.GetSelf().Id,
				PeerId = peer.Id
			};

			var resp = backendClient.Post<BackendResponse<BackendNewConversationResult>>(
				authService.User,
				"/v1/conversations",
				null,
				pc);
			// The snapshot gets the conversation built from the backend's reply, not the request
			// object, so the stored object carries what the server filled in.
			var conversation = Conversation.FromDictionary(resp.Data.ConversationDict);

			// AddOrReplace overwrites any entry already held under the same key.
			localData.Conversations.AddOrReplace(conversation);
			OnDataRefresh();

			// The as cast yields null if the dictionary described a different conversation type.
			return conversation as PrivateConversation;
		}

		public Task<PrivateConversation> CreatePrivateConversationAsync(ClEmployee peer) {
			return ClTask.Run(() => {
				return CreatePrivateConversation(peer);
			});
		}

		/// <summary>
		/// Works like CreatePrivateConversation, keyed on the group id. It returns null before any
		/// snapshot exists.
		/// </summary>
		public GroupConversation CreateGroupConversation(ClGroup group) {
			var localData = GetData();
			if (localData == null) {
				return null;
			}
			var gc = localData.Conversations
				.Where(c => c is GroupConversation)
				.Cast<GroupConversation>()
				.FirstOrDefault(c => c.GroupId == group.Id);
			if (gc != null) {
				return gc;
			}

			gc = new GroupConversation { GroupId = group.Id };
			var resp = backendClient.Post<BackendResponse<BackendNewConversationResult>>(
				authService.User,
				"/v1/conversations",
				null,
				gc);
			var conversation = Conversation.FromDictionary(resp.Data.ConversationDict);

			localData.Conversations.Add(conversation);
			OnDataRefresh();

			return conversation as GroupConversation;
		}

		public Task<GroupConversation> CreateGroupConversationAsync(ClGroup group) {
			return ClTask.Run(() => {
				return CreateGroupConversation(group);
			});
		}

		/// <summary>
		/// Reads only the local message cache and makes no backend call; GetCachedMessages below
		/// does the same.
		/// </summary>
		public ConversationMessageBase GetCachedMessage(
			IConversation conversation,
			string messageId) {
			return this.mMessageCache.GetMessage(conversation.Id, messageId);
		}

		public IList<ConversationMessageBase> GetCachedMessages(
			IConversation conversation) {
			return this.mMessageCache.GetMessages(conversation.Id);
		}

		/// <summary>
		/// Fetches only messages newer than the newest cached one. For example, if the cache ends
		/// at a message sent at 10:05, only later ones are requested. With an empty cache, no date
		/// filter is sent at all.
		/// </summary>
		public Task<IList<ConversationMessageBase>> GetMessagesAsync(
			IConversation conversation,
			bool wantReceipts) {
			// The boundary is read on the caller's thread before the task starts.
			var lastMessage = mMessageCache.GetLastMessage(conversation.Id);
			DateTime? afterDate = null;
			if (lastMessage != null) {
				afterDate = lastMessage.DateSent;
			}

			return ClTask.Run(() => {
				return GetMessagesImpl(
					conversation,
					null,
					null,
					afterDate,
					wantReceipts);
			});
		}

		/// <summary>
		/// Latest maxMessages messages with receipts included and no date bounds.
		/// </summary>
		public Task<IList<ConversationMessageBase>> GetMessagesAsync(
			IConversation conversation,
			int maxMessages) {
			return ClTask.Run(() => {
				return GetMessagesImpl(
					conversation,
					maxMessages,
					null,
					null,
					true);
			});
		}

		/// <summary>
		/// Both date bounds are optional and are passed through as before_date and after_date.
		/// </summary>
		public Task<IList<ConversationMessageBase>> GetMessagesAsync(
			IConversation conversation,
			int maxMessages,
			DateTime? beforeDate,
			DateTime? afterDate) {
			return ClTask.Run(() => {
				return GetMessagesImpl(
					conversation,
					maxMessages,
					beforeDate,
					afterDate,
					true);
			});
		}


		/// <summary>
		/// Builds the query and fetches /v1/messages/{id}. Each entry is converted, and one that
		/// fails validation becomes an InternalErrorMessage. The cache is cleared when the page
		/// does not touch it. Every message then goes through ProcessMessage with caching on and
		/// events off. Finally, any receipts in the response are applied.
		/// </summary>
		IList<ConversationMessageBase> GetMessagesImpl(
			IConversation conversation,
			int? maxMessages,
			DateTime? beforeDate,
			DateTime? afterDate,
			bool wantReceipts) {
			var queryParams = new NameValueCollection();
			if (maxMessages != null) {
				queryParams.Add("num", maxMessages.ToString());
			}

			if (beforeDate != null) {
				// Seven optional fraction digits with trailing zeros dropped and no zone suffix,
				// so 10:04:05.250 is written as T10:04:05.25.
				queryParams.Add("before_date", beforeDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF"));
			}

			if (afterDate != null) {
				queryParams.Add("after_date", afterDate.Value.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFF"));
			}

			if (!wantReceipts) {
				// Receipts are requested by default; only receipts=f is ever sent.
				queryParams.Add("receipts", "f");
			}

			// backendClient uses the /messages/convId endpoint
			var resp = backendClient.Get<BackendResponse<BackendConversationMessagesResult>>(
				authService.User,
				"/v1/messages/" + conversation.Id,
				queryParams);

			var messageList = resp.Data.Messages
				.Select(md => {
					var message = ConversationMessageBase.FromDict(md);
					message.Conversation = conversation;

					string error;
					if (!message.Validate(false, out error)) {
						Logger.Default.Error(LogCategory.InboxSvc, "Message failed validation: {0}", error);
						message = new InternalErrorMessage(message, error);
					}

					return message;
				})
				.ToList();

			// Applies only to fetches without a before bound. If no fetched id equals the first or
			// the last cached id, the page is treated as disjoint from the cache, and
			// ClearMessages resets it first. For example, with A..F cached and G, H fetched, the
			// cache is rebuilt from G and H.
			if (messageList.Count > 0 && beforeDate == null) {
				// Check if our endDate is within the current range of messages we have
				var cachedMessages = mMessageCache.GetMessages(conversation.Id);
				if (cachedMessages.Count > 0) {
					// If the lastDate we download is inside our date range then we don't have to clear it
					var messageInRange = messageList
						.Select(m => m.Id)
						.Where(id => id == cachedMessages[0].Id || id == cachedMessages[cachedMessages.Count - 1].Id)
						.FirstOrDefault();

					if (messageInRange == null) {
						// The last message is not within our range
						ClearMessages(conversation as Conversation);
					}
				}
			}

			// Process all the messages in-memory at the end
			// This will add the new messages to the cache
			// And dispatch new message events
			messageList = messageList
				.Select(m => ProcessMessage(
						conversation as Conversation,
						m,
						false,
						true))
				.ToList();

			// Page receipts take the same path as live ones, so they have an effect only while a
			// read-receipt subscription is active.
			List<ReadReceipt> receipts = resp.Data.ReadReceipts;
			if (receipts != null && receipts.Count > 0) {
				ProcessNewReadReceipts(receipts);
			}

			return messageList;
		}

		/// <summary>
		/// Builds an outbound media message authored by the signed-in employee that refers to the
		/// media by hash. The other two overloads do the same for a location and for plain text.
		/// </summary>
		public UserMediaMessage SendMessage(
			IConversation conversation,
			string mimeType,
			string imageHash) {
			var employee = dirService.GetSelf();
			var message = UserMediaMessage.CreateOutbound(conversation, employee, imageHash);
			SendMessage(message);
			return message;
		}

		public UserLocationMessage SendMessage(
			IConversation conversation,
			double latitude,
			double longitude) {
			var employee = dirService.GetSelf();
			var message = UserLocationMessage.CreateOutbound(conversation, employee, latitude, longitude);
			SendMessage(message);
			return message;
		}

		public UserTextMessage SendMessage(
			IConversation conversation,
			string plaintext) {
			var employee = dirService.GetSelf();
			var message = UserTextMessage.CreateOutbound(
				conversation,
				employee,
				plaintext);
			SendMessage(message);
			return message;
		}

		/// <summary>
		/// Marks the message Pending and raises NewMessages for it on a background task, then
		/// encrypts the payload and sends it on the conversation's endpoint. The message is not put
		/// into the message cache here.
		/// </summary>
		private void SendMessage(UserMessageShell message) {
			message.ReceptionState = ConversationMessageReceptionState.Pending;
			LoadPendingMessage(message);

			var messageJson = message.GenerateOutboundJson(mKeyCache);
			imService.Send(
				message.Conversation.GetEndPoint(),
				new InstantMessage {
					Payload = messageJson
				},
				false
			);
		}

		public IList<ReadReceipt> GetCachedMessageReads(IConversation conversation) {
			return mMessageCache.GetMessageReads(conversation.Id);
		}

		/// <summary>
		/// At most one conversation's receipts are followed. Any previous subscription is torn down
		/// first. The new conversation and callback are stored at once, and the IM subscription
		/// itself is made on a background task.
		/// </summary>
		public void SubscribeToReadReceipt(IConversation conversation, Action<ConversationMessageReadEventArgs> eventCallback) {
			// If we've already got a subscription, unsubscribe first
			if (mCurrentReadReceiptConversation != null) {
				UnsubscribeToReadReceipt(mCurrentReadReceiptConversation);
			}

			mCurrentReadReceiptConversation = conversation;
			mReadReceiptCallback = eventCallback;

			ClTaskFactory.Default.StartNew(() => {
				AppServices.InstantMessagingService.Subscribe(
					conversation.GetReadReceiptEndPoint(),
					HandleNewReadReceipt);
			});
		}

		/// <summary>
		/// The unsubscribe call runs later on a task, but the fields are cleared immediately.
		/// ProcessNewReadReceipts then ignores receipts until a new subscription is stored.
		/// </summary>
		public void UnsubscribeToReadReceipt(IConversation conversation) {
			ClTaskFactory.Default.StartNew(() => {
				AppServices.InstantMessagingService.Unsubscribe(
					conversation.GetReadReceiptEndPoint(),
					HandleNewReadReceipt);
			});

			mCurrentReadReceiptConversation = null;
			mReadReceiptCallback = null;
		}

		/// <summary>
		/// The payload is parsed as a single ReadReceipt and passed on as a one-item list.
		/// </summary>
		private void HandleNewReadReceipt(object sender, InstantMessagingEventArgs e) {
			JObject jsonObj = JObject.Parse(e.Message.Payload);
			ReadReceipt receipt = jsonObj.ToObject<ReadReceipt>(Serializer.DefaultSerializer);
			ProcessNewReadReceipts(new List<ReadReceipt>{receipt});
		}

		/// <summary>
		/// Each receipt is compared with the stored receipt of the same employee in the followed
		/// conversation. A matching MessageId is skipped. Otherwise the receipt is stored and the
		/// callback gets it together with the previous one, if any. For example, employee 7 moving
		/// from m1 to m2 fires once with m1 as previous, and a repeated m2 is skipped.
		/// </summary>
		private void ProcessNewReadReceipts(IList<ReadReceipt> NewReceipts) {
			if (mCurrentReadReceiptConversation == null) { return; }

			foreach (ReadReceipt newReadReceipt in NewReceipts) {
				var eventArgs = new ConversationMessageReadEventArgs {
					NewReadReceipt = newReadReceipt
				};

				ReadReceipt oldReadReceipt = mMessageCache.GetMessageRead(
					mCurrentReadReceiptConversation.Id, newReadReceipt.EmployeeId);

				if (oldReadReceipt != null) {
					eventArgs.PreviousReadReceipt = oldReadReceipt;
				}


				// there is no change - many get repeat events
				if (oldReadReceipt != null &&
					oldReadReceipt.MessageId != null &&
					oldReadReceipt.MessageId.Equals(newReadReceipt.MessageId)) {
					continue;
				}

				mMessageCache.AddMessageReads(mCurrentReadReceiptConversation, new List<ReadReceipt>{newReadReceipt});

				// Trigger callback so update can show up in the chat
				if (mReadReceiptCallback != null) {
					mReadReceiptCallback(eventArgs);
				}
			}
		}


		/// <summary>
		/// Drains the parked messages under their own lock, then processes them outside it. A
		/// message whose conversation is now in the snapshot goes through ProcessMessage with an
		/// event; one whose conversation is still missing is dropped, not parked again. GetData
		/// calls this right after installing a new snapshot.
		/// </summary>
		private void ResolveMessages() {
			KeyValuePair<ConversationMessageBase, string>[] unresolvedCopy;

			lock (unresolvedMessages) {
				unresolvedCopy = unresolvedMessages.ToArray();
				unresolvedMessages.Clear();
			}

			foreach (var kvp in unresolvedCopy) {
				var message = kvp.Key;
				var conversationId = kvp.Value;
				var conversation = GetConversation(conversationId);
				if (conversation == null) {
					continue;
				}

				ProcessMessage(
					conversation,
					message,
					true,
					true);
			}
		}

		/// <summary>
		/// Parses the payload and takes the conversation id from the tail of the topic. A payload
		/// that cannot be parsed is logged and dropped. A message for an unknown conversation is
		/// parked, and a forced refresh is requested; that refresh's GetData(true) later calls
		/// ResolveMessages.
		/// </summary>
		private void HandleConversationCatchAllMessage(object sender, InstantMessagingEventArgs e) {
			ConversationMessageBase message;
			try {
				var msgDict = JObject.Parse(e.Message.Payload);
				message = ConversationMessageBase.FromDict(msgDict);
			} catch (Exception ex) {
				Logger.Default.Error(LogCategory.InboxSvc, "Error deserializing message: {0}", ex);
				return;
			}

			var conversationId = ConversationEndpoint.GetTopicTail(e.Topic);
			var conversation = GetConversation(conversationId);
			if (conversation == null) {
				lock (unresolvedMessages) {
					unresolvedMessages[message] = conversationId;
				}

				// We may have triggered a refresh if we're already subscribed,
				// but want to force an out-of-band refresh to rule out a race
				// condition with catchup messages on subscribe.
				RefreshAsync(true);
			} else {
				ProcessMessage(
					conversation,
					message,
					true,
					true);
			}
		}

		/// <summary>
		/// Resets the conversation's last message, message count and unread count along with its
		/// cached messages, so later ProcessMessage calls rebuild them from the new page.
		/// </summary>
		private void ClearMessages(Conversation conversation) {
			conversation.LastMessage = null;
			conversation.MessageCount = 0;
			if (conversation.ReaderInfo != null) {
				conversation.ReaderInfo.NumUnread = 0;
			}
			mMessageCache.ClearCache(conversation.Id);
		}

		/// <summary>
		/// Attaches the message to the conversation and asks the directory to refresh when a
		/// private peer is unknown. A message that fails validation becomes an
		/// InternalErrorMessage. A message already cached is replaced by the cached instance with
		/// counters untouched. A new one is decrypted if it is a user shell and cached when allowed
		/// and cacheable. If it is newer than LastMessage, the counters are updated. The returned
		/// message replaces the input.
		/// </summary>
		private ConversationMessageBase ProcessMessage(
			Conversation conversation,
			ConversationMessageBase message,
			bool shouldPostEvent,
			bool shouldCacheMessage) {
			message.Conversation = conversation;

			if (conversation.ConversationType == ConversationType.Private) {
				var pc = conversation as PrivateConversation;
				if (dirService.GetEmployeeById(pc.PeerId) == null) {
					// This is a possible race condition, where we are getting
					// conversation/message updates before the directory has
					// synced and employees who have created conversations
					// with the user have logged in for the first time since
					// last having a conversation with the current user.

					// Log this as a refresh of the directory service, which
					// is where the employee list comes from.
					dirService.RefreshDataAsync();
				}
			}

			string error;
			if (!message.Validate(false, out error)) {
				Logger.Default.Error(LogCategory.InboxSvc, "Message failed validation: {0}", error);
				message = new InternalErrorMessage(message, error);
			} else {
				// Check if we have the message in our cache.
				var cachedMessage = this.mMessageCache.GetMessage(conversation.Id, message.Id);
				// Reusing the cached instance keeps one object per message id. It also stops
				// counters from being bumped twice when a message arrives both through the
				// subscription and through a fetch.
				if (cachedMessage != null) {
					cachedMessage.Conversation = conversation;
					message = cachedMessage;
				} else {
					var userEncrypted = message as UserMessageShell;
					if (userEncrypted != null && UserMessageShell.IsUserShellType(userEncrypted)) {
						try {
							// A decryption error becomes an InternalErrorMessage carrying the
							// exception text, so the remaining messages of a page are still
							// processed.
							message = userEncrypted.Decrypt(mKeyCache);
						} catch (Exception ex) {
							message = new InternalErrorMessage(userEncrypted, ex.Message);
						}
					}

					if (shouldCacheMessage && message.IsCacheable) {
						this.mMessageCache.AddMessage(message);
					}

					// See if we need to update the last message.
					if (conversation.LastMessage == null ||
						conversation.LastMessage.DateSent.CompareTo(message.DateSent) < 0) {
						conversation.MessageCount++;
						if (message.IsLastMessageable) {
							conversation.LastMessage = message;

							if (conversation.ReaderInfo == null) {
								conversation.ReaderInfo = new ConversationReaderInfo();
							}
							// The employee's own message resets unread to zero, and anyone else's
							// adds one. The self id is converted to a string to compare with
							// AuthorId.
							if (message.AuthorId == dirService.GetSelf().Id.ToString()) {
								conversation.ReaderInfo.NumUnread = 0;
							} else {
								conversation.ReaderInfo.NumUnread++;
							}
						}
					}
				}
			}

			if (shouldPostEvent) {
				var newMessagesHandler = newMessagesEvent;
				if (null != newMessagesHandler) {
					ClTask.Run(() => {
						newMessagesHandler(this, new ConversationMessageEventArgs() {
							Conversation = conversation,
							NewMessages = new List<ConversationMessageBase> { message }
						});
					});
				}
			}

			return message;
		}

		/// <summary>
		/// Raises NewMessages for a message being sent, using its own Conversation, on a background
		/// task.
		/// </summary>
		private void LoadPendingMessage(ConversationMessageBase message) {
			var newMessagesHandler = newMessagesEvent;
			if (null != newMessagesHandler) {
				ClTask.Run(() => {
					newMessagesHandler(this, new ConversationMessageEventArgs() {
						Conversation = message.Conversation as Conversation,
						NewMessages = new List<ConversationMessageBase> { message }
					});
				});
			}
		}

		/// <summary>
		/// Without force, this just returns the current snapshot. With force, it loads only after
		/// Init and when foreground dependencies hold, which count as essential while no snapshot
		/// exists. It fetches /v2/inbox, writes the raw JSON to the cache file, builds a new
		/// InboxData and processes last messages outside the lock. It then installs the snapshot
		/// and resolves parked messages under sync, and sets Loaded. A null or data-less response
		/// keeps the old snapshot and state.
		/// </summary>
		private InboxData GetData(bool force = false) {
			if (force && initialized && this.CheckForegroundDependencies(serviceData == null)) {
				var json = backendClient.Get(authService.User, "/v2/inbox", null);
				CacheManager.StoreEntity(authService.User, CacheFileName, json);
				var backendData = JsonConvert.DeserializeObject<BackendResponse<BackendInboxResult>>(
					json,
					Serializer.SerializerSettings);
				if (backendData != null && backendData.Data != null) {
					var tempInboxData = new InboxData(backendData.Data);

					ProcessLastMessages(tempInboxData.Conversations);

					lock (sync) {
						serviceData = tempInboxData;
						ResolveMessages();
					}

					SetNewState(InboxServiceState.Loaded);
				}
			}

			return serviceData;
		}

		/// <summary>
		/// Replaces each conversation's raw last message with a processed one. The processed
		/// message comes from mLastMessageCache when its id is there; otherwise it comes from
		/// ProcessMessage without event or caching and is then remembered. In that call LastMessage
		/// is the message itself, so the equal DateSent leaves the counters unchanged.
		/// </summary>
		private void ProcessLastMessages(IEnumerable<Conversation> conversations) {
			foreach (var conversation in conversations) {
				if (conversation.LastMessage == null) {
					continue;
				}

				ConversationMessageBase message = mLastMessageCache.GetMessage(conversation.Id, conversation.LastMessage.Id);
				if (message != null) {
					message.Conversation = conversation;
					conversation.LastMessage = message;
				}
				else {
					message = ProcessMessage(conversation, conversation.LastMessage, false, false);
					// We need to call ProcessMessage, because we need to decrypt + other verification checks
					if (message != null) {
						mLastMessageCache.SetMessage(conversation, message);
					}

					conversation.LastMessage = message;
				}
			}
		}

		/// <summary>
		/// Any app state change retries Init and re-evaluates the subscription. Entering background
		/// also remembers the current conference call for HandleConferenceUpdateFromInboxRefresh.
		/// </summary>
		private void HandleAppStateChange(object sender, ClServiceStateChangeEventArgs<AppState> e) {
			Init();
			ManageServiceState();

			if (e.NewState.RunMode == AppRunMode.Background){
				mVoipConferenceCallCacheDuringBackgroundMode = AppServices.VoipConferenceService.GetCurrent();
			}
		}

		/// <summary>
		/// Logging in retries Init. Any other auth state runs Deinit, which also unhooks this
		/// handler and the other dependency handlers.
		/// </summary>
		private void HandleAuthStateChange(object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e) {
			var newState = e.NewState;
			switch (newState) {
			case AuthenticationServiceState.LoggedIn:
				Init();
				ManageServiceState();
				break;
			default:
				Deinit();
				break;
			}
		}

		private void HandleDirStateChange(object sender, ClServiceStateChangeEventArgs<DirectoryServiceState> e) {
			Init();
			ManageServiceState();
		}

		private void HandleImServiceStateChange(object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e) {
			Init();
			ManageServiceState();
		}

		/// <summary>
		/// New directory data can change the user's groups, so subscription setup and refresh are
		/// re-run.
		/// </summary>
		private void HandleDirServiceDataRefresh(object sender, EventArgs e) {
			SubscribeAndRefresh();
		}

		/// <summary>
		/// The conversation is added under sync to whatever snapshot exists. SubscribeAndRefresh
		/// then compares the group set and forces a refresh if it changed.
		/// </summary>
		private void HandleAfterGroupUpdate(object sender, GroupUpdateEventArgs e) {
			if (e.Conversation != null) {
				lock (sync) {
					var data = GetData(false);
					// Before the first load there is no snapshot; the refresh below brings the conversation.
					if (data != null) {
						data.AddConversation(e.Conversation);
					}
				}
			}

			SubscribeAndRefresh();
		}

		/// <summary>
		/// Init needs the app able to initialize at background level, a logged-in user and a
		/// directory past Uninitialized. Network is not checked here, and Init reads only the local
		/// cache.
		/// </summary>
		private bool CheckInitDependencies() {
			bool canInit =
				AppServices.AppStateService.CanInit(AppRunMode.Background, true) &&
				authService.CurrentState == AuthenticationServiceState.LoggedIn &&
				dirService.CurrentState != DirectoryServiceState.Uninitialized;

			return canInit;
		}

		private bool CheckBackgroundDependencies() {
			bool canRun =
				AppServices.AppStateService.CanRun(AppRunMode.Background, false) &&
				authService.CurrentState == AuthenticationServiceState.LoggedIn &&
				dirService.CurrentState != DirectoryServiceState.Uninitialized;

			return canRun;
		}

		/// <summary>
		/// Backend work also needs foreground run mode and an available network. Callers pass
		/// serviceData == null as isEssential, so the first load is marked essential.
		/// </summary>
		private bool CheckForegroundDependencies(bool isEssential = false) {
			bool canRun =
				AppServices.AppStateService.CanRun(AppRunMode.Foreground, isEssential) &&
				authService.CurrentState == AuthenticationServiceState.LoggedIn &&
				dirService.CurrentState != DirectoryServiceState.Uninitialized &&
				PlatformStuff.Network.CurrentState == NetworkState.Available;

			return canRun;
		}

		/// <summary>
		/// Both endpoints belong to the signed-in employee. They are built inside Init, which runs
		/// only after the directory has left Uninitialized.
		/// </summary>
		private void CreateEndpoints() {
			var employeeId = dirService.GetSelf().Id;
			this.mConversationEndpoint = ConversationEndpoint.CreateForSubscribe(employeeId);
			this.mVoipConferenceEndpoint = VoipConferenceEndpoint.CreateForSubscribe(employeeId);
		}

		/// <summary>
		/// Builds a fresh set of the user's group ids from the directory, for comparison with
		/// mGroups.
		/// </summary>
		private HashSet<int> GetGroups() {
			int selfId = dirService.GetSelf().Id;
			var groupIds = new HashSet<int>();
			foreach (var group in dirService.GetGroups(selfId)) {
				groupIds.Add(group.Id);
			}

			return groupIds;
		}

		/// <summary>
		/// The flag and dependencies are checked outside sync, and the flag is checked again inside
		/// it, so concurrent state events run the setup once. A failed cache load is logged and
		/// does not stop initialization. Setting the event releases refreshes that are waiting.
		/// </summary>
		private void Init() {
			if (!initialized && CheckInitDependencies()) {
				lock (sync) {
					if (!initialized) {
						CreateEndpoints();

						SetNewState(InboxServiceState.Initialized);

						try {
							var backendData = CacheManager.LoadObject<BackendResponse<BackendInboxResult>>(authService.User, CacheFileName);
							if (backendData != null && backendData.Data != null) {
								var tempInboxData = new InboxData(backendData.Data);

								ProcessLastMessages(tempInboxData.Conversations);

								serviceData = tempInboxData;
								SetNewState(InboxServiceState.LoadedFromCache);
							}
						} catch (Exception ex) {
							Logger.Default.Error(LogCategory.InboxSvc, "Failed to load from cache {0}", ex.StackTrace);
						}

						this.initialized = true;
						mInitializedEvent.Set();
					}
				}
			}
		}

		/// <summary>
		/// Removes every handler the constructor added, so this instance no longer reacts to a
		/// later login. It also clears initialized and makes new refreshes block on
		/// mInitializedEvent. The subscription, the snapshot and the caches are left as they are.
		/// </summary>
		private void Deinit() {
			AppServices.AppStateService.StateChange -= HandleAppStateChange;
			this.authService.StateChange -= HandleAuthStateChange;
			this.dirService.StateChange -= HandleDirStateChange;
			this.imService.StateChange -= HandleImServiceStateChange;
			this.dirService.DataRefresh -= HandleDirServiceDataRefresh;

			this.dirService.AfterGroupUpdate -= HandleAfterGroupUpdate;

			this.initialized = false;
			mInitializedEvent.Reset();
			SetNewState(InboxServiceState.Uninitialized);
		}

		private void ManageServiceState() {
			// If we are not initialized yet, then it might be that dependencies are not yet initialized, or this is state triggered from
			// dependencies.
			if (!this.initialized) {
				return;
			}

			// Background drops the catch-all subscription. Foreground subscribes and refreshes
			// only when dependencies allow it and no subscription is active.
			switch (AppServices.AppStateService.CurrentState.RunMode) {
			case AppRunMode.Background:
				// If we are in background then close all subscriptions
				if (subscribed) {
					imService.Unsubscribe(
						new IInstantMessagingEndpoint[] {
							mConversationEndpoint,
							mVoipConferenceEndpoint
						},
						HandleCatchAllMessage);
					subscribed = false;
				}
				break;
			case AppRunMode.Foreground:
				if (this.CheckForegroundDependencies(serviceData == null) && !subscribed) {
					SubscribeAndRefresh();
				}
				break;
			}
		}

		/// <summary>
		/// Runs setup on the single-concurrency factory. A continuation on the same scheduler then
		/// forces a refresh if setup reported a change or an earlier refresh has not yet succeeded.
		/// </summary>
		private void SubscribeAndRefresh() {
			SetupCatchAllAsync().ContinueWith(t => {
				if (t.Result) {
					mRefreshNeeded = true;
				}

				if (mRefreshNeeded) {
					RefreshAsync(true);
				}
			}, mTaskFactory.Scheduler);
		}

		/// <summary>
		/// Returns true when a refresh is warranted: the subscription was just created, or the
		/// user's group set differs from mGroups. For example, if mGroups is {1,2} and the
		/// directory now gives {1,2,3}, mGroups becomes {1,2,3} and the result is true. The same
		/// set with an existing subscription returns false. Exceptions are logged and return false.
		/// </summary>
		private Task<bool> SetupCatchAllAsync() {
			return mTaskFactory.StartNew<bool>(delegate () {
				if (!this.CheckForegroundDependencies(serviceData == null)) {
					return false;
				}

				try {
					bool groupsChanged = false;
					if (!subscribed) {
						imService.Subscribe(
							new IInstantMessagingEndpoint[] {
								mConversationEndpoint,
								mVoipConferenceEndpoint
							},
							HandleCatchAllMessage);
						subscribed = true;
						groupsChanged = true;
					}

					lock (mGroups) {
						var groupIds = GetGroups();
						if (groupIds.SetEquals(mGroups)) {
							return groupsChanged;
						}

						mGroups.Clear();
						mGroups.UnionWith(groupIds);
						return true;
					}
				} catch (Exception ex) {
					AppServices.Log.Error(LogCategory.InboxSvc,
						"SetupCatchAllAsync, exception = {0} {1}",
						ex.Message,
						ex.StackTrace);

					return false;
				}
			});
		}

		/* Conversation/conference catch-all message handling. Decides which type
		 * the message is and handles it appropriately. */
		private void HandleCatchAllMessage(object sender, InstantMessagingEventArgs e) {
			// Any topic that does not match the conversation endpoint is treated as a conference
			// message.
			if (mConversationEndpoint.MatchesTopic(e.Topic)) {
				this.HandleConversationCatchAllMessage(sender, e);
			} else {
				this.HandleConferenceCatchAllMessage(sender, e);
			}
		}

		/// <summary>
		/// True once a snapshot has been loaded from either the cache or the backend.
		/// </summary>
		public bool HasData() {
			return
				this.CurrentState == InboxServiceState.LoadedFromCache ||
				this.CurrentState == InboxServiceState.Loaded;
		}

		/// <summary>
		/// Coalesces refreshes: while one is in flight, its task is returned and this call's force
		/// value is ignored. The new task waits for Init, then calls GetData(force); with force
		/// false it loads nothing, yet Refresh is still raised. The returned task completes before
		/// its continuations run.
		/// </summary>
		public Task RefreshAsync(bool force = false) {
			var newTask = new Task(() => {
				mInitializedEvent.WaitOne();
				GetData(force);
			});

			// Track the task to prevent concurrent background refreshes.
			var existingTask = Interlocked.CompareExchange(ref mRefreshTask, newTask, null);
			if (existingTask != null) {
				return existingTask;
			}

			// Wrap a continuation assigning the result to the same task so that
			// referencing callers can wait on our result (the DataRefresh event).
			newTask.ContinueWith(t => {
				// Clearing the slot first lets the next RefreshAsync start a new task even if this
				// one faulted.
				Interlocked.Exchange(ref mRefreshTask, null);
				if (!t.IsFaulted) {
					mRefreshNeeded = false;
					return true;
				}

				return false;
			}, mTaskFactory.Scheduler)
			.ContinueWith(t => {
				if(t.Result) {
					OnDataRefresh();
					HandleConferenceUpdateFromInboxRefresh();
				}
			}, TaskScheduler.Default);

			// Begin the refresh.
			newTask.Start(TaskScheduler.Default);

			return newTask;
		}

		/// <summary>
		/// Asynchronously reset the server-side badge if needed.
		/// </summary>
		public Task ResetBadgeCounterAsync(int count = 0, bool saveImmediate = false) {
			return ClTask.Run(() => {
				try {
					var sendUpdate = false;
					if (ClSettings.Instance.MessageLogLastUnreadCount != count) {
						ClSettings.Instance.MessageLogLastUnreadCount = count;
						sendUpdate = true;
					}
					if (sendUpdate) {
						var body = new Dictionary<string, object> {
							{"count", count}
						};
						backendClient.Post<BackendResponse>(
							authService.User,
							"/v1/conversations/reset_badge",
							null,
							body);
					}
				} catch (Exception ex) {
					AppServices.TrackingService.Error("async error",
						"InboxService.ResetBadgeCounterAsync failed: " + ex.Message);
				}
			});
		}

		/// <summary>
		/// Posts the read date and writes the returned reader info onto the snapshot's
		/// conversation. If the caller passed a different instance, that one is updated too.
		/// Refresh is then raised on the main-thread scheduler, or the failure is tracked.
		/// </summary>
		public Task SetDateSeenAsync(IConversation inConv, DateTime dateRead) {
			return ClTask.Run(() => {
				var body = new Dictionary<string, object> {
					{"date_read", dateRead}
				};
				var resp = backendClient.Post<BackendResponse<ConversationReaderInfo>>(
					authService.User,
					"/v1/conversations/dateread/" + inConv.Id,
					null,
					body);

				// Update the authoritative copy.
				var existing = GetConversation(inConv.Id);
				existing.ReaderInfo = resp.Data;
				if (inConv != existing) {
					inConv.ReaderInfo = resp.Data;
				}
			}).ContinueWith(t => {
				// We don't call RefreshAsync since we want to update immediately.
				if (!t.IsFaulted) {
					OnDataRefresh();
				} else {
					AppServices.TrackingService.Error("async error",
						"ConversationService.SetDateReadUtcAsync failed: " + t.Exception.Message);
				}
			}, AppServices.MainThreadScheduler);
		}

		/// <summary>
		/// Can broadcast a read receipt for the message on the conversation's receipt endpoint. It
		/// then marks the conversation read up to the message's DateSent and zeroes unread locally,
		/// without a backend call.
		/// </summary>
		public void SetDateSeen(IConversation inConv, ConversationMessageBase message, bool sendUpdate) {
			if (sendUpdate) {
				var readReceipt = new ReadReceipt {
					EmployeeId= AppServices.DirectoryService.GetSelf().Id,
					MessageId = message.Id,
					DateRead = message.DateSent
				};
				var msg = JsonConvert.SerializeObject(readReceipt, Formatting.None, Serializer.SerializerSettings);
				imService.Send(
					inConv.GetReadReceiptEndPoint(),
					new InstantMessage {
						Payload = msg
					},
					false);
			}
			if (inConv.ReaderInfo == null) {
				inConv.ReaderInfo = new ConversationReaderInfo();
			}
			inConv.ReaderInfo.DateRead = message.DateSent;
			inConv.ReaderInfo.NumUnread = 0;
		}

		/// <summary>
		/// DateTime.MinValue stands for a conversation with no reader info.
		/// </summary>
		public DateTime GetDateSeen(IConversation inConv) {
			if (inConv.ReaderInfo == null) {
				return DateTime.MinValue;
			}

			return inConv.ReaderInfo.DateRead;
		}

		/// <summary>
		/// The backend returns the stored hidden date as a string. DateTime.Parse reads it with the
		/// current culture, and only the given conversation instance is updated.
		/// </summary>
		public Task SetDateHiddenAsync(IConversation conv, DateTime dateHidden) {
			return ClTask.Run(() => {
				var body = new Dictionary<string, object> {
					{"date_hidden", dateHidden}
				};
				var resp = backendClient.Post<BackendResponse<string>>(
					authService.User,
					"/v1/conversations/datehidden/" + conv.Id,
					null,
					body);

				// Update the authoritative copy.
				conv.DateHidden = DateTime.Parse(resp.Data);
			}).ContinueWith(t => {
				// We don't call RefreshAsync since we want to update immediately.
				if (!t.IsFaulted) {
					OnDataRefresh();
				} else {
					AppServices.TrackingService.Error("async error",
						"ConversationService.SetDateHiddenUtcAsync failed: " + t.Exception.Message);
				}
			}, AppServices.MainThreadScheduler);
		}

		public DateTime GetDateHidden(IConversation conv) {
			return conv.DateHidden;
		}

		public event EventHandler<System.EventArgs> Refresh {
			add { refreshEvent += WeakEventHandler<System.EventArgs>.Create(value, h => refreshEvent -= h); }
			remove { refreshEvent -= WeakEventHandler<System.EventArgs>.EventFindWeakHandler(refreshEvent, value); }
		}

		/// <summary>
		/// Unlike the other events, Refresh is raised synchronously on the calling thread: the
		/// refresh continuation, the main-thread scheduler or the conversation-creating caller.
		/// </summary>
		private void OnDataRefresh() {
			var refresh = refreshEvent;
			if (refresh == null) {
				return;
			}
			refresh(this, System.EventArgs.Empty);
		}

		/// <summary>
		/// Call logs are keyed by the peer id of a private conversation. Group conversations, a
		/// missing snapshot or a peer with no entries yield null. The getter runs under the
		/// snapshot lock, so its copy or pick sees no concurrent change.
		/// </summary>
		private T GetVoipCallLogImpl<T>(IConversation conv, Func<UniqueCollection<string, VoipCallLogEntry>, T> dataGetter) where T : class {
			var privConv = conv as PrivateConversation;
			if (privConv == null) {
				return null;
			}

			var data = GetData();
			if (data == null) {
				return null;
			}

			lock (data) {
				if (!data.Entries.ContainsKey(privConv.PeerId)) {
					return null;
				}

				var convLog = data.Entries[privConv.PeerId];
				return dataGetter(convLog);
			}
		}

		public VoipCallLogEntry GetLastVoipCall(IConversation conv) {
			// Last entry in the peer's log, in the collection's order, or null when the log is
			// empty.
			return GetVoipCallLogImpl(conv, convLog => convLog.LastOrDefault());
		}

		public IEnumerable<VoipCallLogEntry> GetVoipCallLog(IConversation conv) {
			return GetVoipCallLogImpl(conv, convLog => convLog.ToList());
		}

		/// <summary>
		/// The interface's StateChange event forwards to the base class event.
		/// </summary>
		event EventHandler<ClServiceStateChangeEventArgs<InboxServiceState>> IServiceBase<InboxServiceState>.StateChange {
			add { base.StateChange += value; }
			remove { base.StateChange -= value; }
		}
	}
}
