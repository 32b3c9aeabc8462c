/*
 * Tracks the presence of the local employee and coworkers over an instant-messaging service.
 * PresenceDescriptor is the JSON message, and its typing and speaking flags lapse on read after
 * two seconds; PresenceEndpoint builds the topics. PresenceService subscribes to the company
 * topic, plus the current location's topic, while the app is in the foreground and messaging is
 * online. It caches each received descriptor per employee and reports changed employees through
 * EmployeeUpdate: at once for updates from a location, in three-second batches otherwise. Local
 * state changes are cached, reported at once and sent to a non-main location; typing and speaking
 * go through one chained action per flag.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

using Segment;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
    public class PresenceDescriptor
    {
        public PresenceDescriptor()
        {

        }

        [JsonProperty("eid")]
        public int EmployeeId { 
            get;
            set;
        }

        /// <summary>
        /// The getter clears Speaking or Typing when UpdateTime is older than the matching timeout,
        /// without changing the stored value. For example, a Typing update stamped three seconds
        /// ago reads back without Typing, but IsChanged still sees it. Serialization also goes
        /// through this getter.
        /// </summary>
        [JsonProperty("s")]
        public PresenceState State { 
            get {
                var st = state;
                if (st != PresenceState.None) {
                    var age = DateTime.UtcNow - UpdateTime;
                    if (st.HasFlag(PresenceState.Speaking) && age > SpeakingAge) {
                        st &= ~PresenceState.Speaking;
                    }
                    if (st.HasFlag(PresenceState.Typing) && age > TypingAge) {
                        st &= ~PresenceState.Typing;
                    }
                }
                return st;
            }
            set {
                state = value;
            }
        }
        /// <summary>
        /// Copied from PresenceService's two-second timeouts.
        /// </summary>
        static readonly TimeSpan TypingAge = PresenceService.TypingTimeout;
        static readonly TimeSpan SpeakingAge = PresenceService.SpeakingTimeout;
        PresenceState state;
        /// <summary>
        /// Lapse checks compare this with DateTime.UtcNow, and every writer here stamps it with
        /// DateTime.UtcNow.
        /// </summary>
        [JsonProperty("t")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime UpdateTime { get; set; }

        [JsonProperty("l")]
        [JsonConverter(typeof(AppLocationConverter))]
        public IAppLocation Location { get; set; }

        public override string ToString()
        {
            return string.Format("[PresenceDescriptor: EmployeeId={0}, State={1}]", EmployeeId, State);
        }

        /// <summary>
        /// Compares the raw stored state and the location paths; both descriptors need a non-null
        /// Location.
        /// </summary>
        public bool IsChanged(PresenceDescriptor desc) {
            return desc.state != state || !desc.Location.Path.Equals(Location.Path);
        }
    }

    /// <summary>
    /// For company 7, the company form is /clem/pres/7/+ and the employee form is /clem/pres/7/42
    /// for employee 42. A location form appends Path directly, so a Path of /room/5 gives
    /// /clem/pres/room/5. Only the company form calls InitRegex.
    /// </summary>
    public class PresenceEndpoint : InstantMessagingEndpoint 
    {
        public PresenceEndpoint(int companyId)
        {
            Topic = string.Format("/clem/pres/{0}/+", companyId);
            InitRegex();
        }
        public PresenceEndpoint(int companyId, int employeeId)
        {
            Topic = string.Format("/clem/pres/{0}/{1}", companyId, employeeId);
        }
        public PresenceEndpoint(IAppLocation location)
        {
            Topic = string.Format("/clem/pres{0}", location.Path);
        }
    }
}

namespace IxveZa
{
    public class PresenceService : IPresenceService
    {
        private IAuthenticationService authService;
        private IDirectoryService dirService;
        private IInstantMessagingService imService;
        /// <summary>
        /// Latest descriptor per employee, including placeholders from GetPresence; newItems holds
        /// those not yet reported through EmployeeUpdate. Both are guarded by sync.
        /// </summary>
        private Dictionary<int, PresenceDescriptor> cache = new Dictionary<int, PresenceDescriptor> (IntEqualityComparer.Instance);
        private Dictionary<int, PresenceDescriptor> newItems = new Dictionary<int, PresenceDescriptor> (IntEqualityComparer.Instance);
        private object sync = new object ();
        internal static readonly TimeSpan TypingTimeout = TimeSpan.FromSeconds (2);
        internal static readonly TimeSpan SpeakingTimeout = TimeSpan.FromSeconds (2);
        private static readonly TimeSpan IncomingStatusUpdatesDelay = TimeSpan.FromSeconds (3);
        /// <summary>
        /// Batching window for received updates, made one-shot in the constructor; RaiseEvent stops
        /// it and drains newItems.
        /// </summary>
        private System.Timers.Timer eventTimer = new System.Timers.Timer (IncomingStatusUpdatesDelay.TotalMilliseconds);

        /// <summary>
        /// One chain per activity flag, kept together with the location it was created for.
        /// </summary>
        private Dictionary<PresenceState, Tuple<IAppLocation, ChainedAction>> activityActions = new Dictionary<PresenceState, Tuple<IAppLocation, ChainedAction>> ();

        /// <summary>
        /// Set once the background prerequisites hold and never cleared here; it gates subscribing,
        /// ResendPresence and sending. subscribed is reset on Unbound so that reconnecting
        /// subscribes again.
        /// </summary>
        private bool initialized;
        private bool subscribed;
        private PresenceState currentState = PresenceState.Offline;
        private IAppLocation currentLocation = MainUILocation.Instance;
        /// <summary>
        /// Created with a limit of one; every public method except GetPresence, and every event
        /// handler, queues its work here.
        /// </summary>
        private LimitedConcurrencyTaskFactory mTaskFactory = new LimitedConcurrencyTaskFactory (1);

        /// <summary>
        /// Hooks the app, auth and messaging state events and prepares the timer, then runs Init
        /// and ManageServiceState at once in case the prerequisites already hold.
        /// </summary>
        public PresenceService (IAuthenticationService authService, IDirectoryService dirService,
            IInstantMessagingService imService)
        {
            this.authService = authService;
            this.dirService = dirService;
            this.imService = imService;

            AppServices.AppStateService.StateChange += HandleAppServiceStateChange;
            this.authService.StateChange += AuthService_HandleStateChange;
            this.imService.StateChange += HandleImServiceStateChange;

            this.eventTimer.AutoReset = false;
            this.eventTimer.Elapsed += HandleEventTimerElapsed;

            Init ();

            ManageServiceState ();
        }

        /// <summary>
        /// Detaches the constructor's handlers and stops the timer; subscriptions and the cache are
        /// left as they are.
        /// </summary>
        private void Deinit ()
        {
            AppServices.AppStateService.StateChange -= HandleAppServiceStateChange;
            authService.StateChange -= AuthService_HandleStateChange;
            imService.StateChange -= HandleImServiceStateChange;

            this.eventTimer.Enabled = false;
            this.eventTimer.Elapsed -= HandleEventTimerElapsed;
        }

        /// <summary>
        /// Any auth state other than LoggedIn detaches the service, and nothing here reattaches it.
        /// </summary>
        private void AuthService_HandleStateChange (object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e)
        {
            switch (e.NewState) {
            case AuthenticationServiceState.LoggedIn:
                break;
            default:
                Deinit ();
                break;
            }
        }

        private bool CheckInitDependencies ()
        {
            return AppServices.AppStateService.CanRun (AppRunMode.Background)
                && (imService.CurrentState == InstantMessagingServiceState.Online);
        }

        /// <summary>
        /// Stricter than CheckInitDependencies because it requires foreground; it gates
        /// CachePresence.
        /// </summary>
        private bool CheckRunDependencies ()
        {
            return AppServices.AppStateService.CanRun (AppRunMode.Foreground)
                && (imService.CurrentState == InstantMessagingServiceState.Online);
        }

        private List<IInstantMessagingEndpoint> DeriveEndpoints ()
        {
            // The company's presence topics carry the last wills (Offline); the main UI location
            // has no conversation endpoint, so on the main screen only they are listened to.
            var endpoints = new List<IInstantMessagingEndpoint> { new PresenceEndpoint (dirService.GetSelf ().CompanyId) };
            if (!(currentLocation is MainUILocation)) {
                endpoints.Add (new PresenceEndpoint (currentLocation));
            }
            return endpoints;
        }

        private void Init ()
        {
            if (CheckInitDependencies () && !initialized) {
                initialized = true;
            }
        }

        /// <summary>
        /// Subscription follows the app's run mode: Background unsubscribes and stops the batching
        /// timer, Foreground subscribes, and other modes change nothing. Endpoints are rebuilt from
        /// currentLocation each time.
        /// </summary>
        private void ManageServiceState ()
        {
            if (!CheckInitDependencies () || !initialized) {
                return;
            }

            switch (AppServices.AppStateService.CurrentState.RunMode) {
            case AppRunMode.Background:
                if (subscribed) {
                    var endpoints = DeriveEndpoints ();
                    imService.Unsubscribe (endpoints, HandleNewMessage);
                    subscribed = false;
                }
                eventTimer.Enabled = false;
                break;
            case AppRunMode.Foreground:
                if (!subscribed) {
                    var endpoints = DeriveEndpoints ();
                    imService.Subscribe (endpoints, HandleNewMessage);
                    subscribed = true;
                }
                break;
            }
        }

        private void HandleAppServiceStateChange (object sender, ClServiceStateChangeEventArgs<AppState> e)
        {
            mTaskFactory.StartNew (() => {
            if (AppServices.AppStateService.CanRun (AppRunMode.Background)) {
                    Init ();
                    ManageServiceState ();
                }
            });
        }

        /// <summary>
        /// Unbound only clears subscribed, so the next state change subscribes again; any other
        /// state runs Init and ManageServiceState, then republishes the current state.
        /// </summary>
        private void HandleImServiceStateChange (object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
        {
            mTaskFactory.StartNew (() => {
            if (imService.CurrentState == InstantMessagingServiceState.Unbound) {
                    subscribed = false;
                } else {
                    Init ();
                    ManageServiceState ();
                    ResendPresence ();
                }
            });
        }

        /// <summary>
        /// Echoes of the local employee's own messages are skipped. Updates carrying a non-main
        /// location raise the event at once; those with no location or the main UI location wait
        /// for the batching timer.
        /// </summary>
        private void HandleNewMessage (object sender, InstantMessagingEventArgs e)
        {
            mTaskFactory.StartNew (() => {
            var delta = JsonConvert.DeserializeObject<PresenceDescriptor> (e.Message.Payload);
                if (delta.EmployeeId == dirService.GetSelf ().Id) {
                    return;
                }
                CachePresence (delta, delta.Location != null && !(delta.Location is MainUILocation));
            });
        }

        private void HandleEventTimerElapsed (object sender, System.Timers.ElapsedEventArgs e)
        {
            mTaskFactory.StartNew (() => {
            RaiseEvent ();
            });
        }

        /// <summary>
        /// Handlers are stored through WeakEventHandler wrappers, and remove looks up the wrapper
        /// for the given handler.
        /// </summary>
        public event EventHandler<EmployeeUpdateEventArgs> EmployeeUpdate {
            add {
                employeeUpdate += WeakEventHandler<EmployeeUpdateEventArgs>.Create (value, h => employeeUpdate -= h);
            }
            remove {
                employeeUpdate -= WeakEventHandler<EmployeeUpdateEventArgs>.EventFindWeakHandler (employeeUpdate, value);
            }
        }

        private EventHandler<EmployeeUpdateEventArgs> employeeUpdate;

        public System.Threading.Tasks.Task SetPresence (PresenceState presenceState, IAppLocation location = null)
        {
            return mTaskFactory.StartNew (() => {
                SetPresenceInternal (presenceState, location);
            });
        }

        public System.Threading.Tasks.Task SignalTyping (IAppLocation location, bool isTyping)
        {
            return mTaskFactory.StartNew (() => {
                SignalAction (location, isTyping, PresenceState.Typing, TypingTimeout);
            });
        }

        public System.Threading.Tasks.Task SignalSpeaking (IAppLocation location, bool isSpeaking)
        {
            return mTaskFactory.StartNew (() => {
                SignalAction (location, isSpeaking, PresenceState.Speaking, SpeakingTimeout);
            });
        }

        /// <summary>
        /// Locations are compared by reference, so a different instance with the same Path counts
        /// as a move. The old location topic is dropped before the new one is added. An exception
        /// from either is swallowed, and one from Unsubscribe leaves currentLocation unchanged.
        /// Presence is then resent to the new location.
        /// </summary>
        public System.Threading.Tasks.Task SetLocation (IAppLocation location)
        {
            return mTaskFactory.StartNew (() => {
                if (location == null) {
                    location = MainUILocation.Instance;
                }
                if (currentLocation == location) {
                    return;
                }
                try {
                    if (!(currentLocation is MainUILocation)) {
                        imService.Unsubscribe (new PresenceEndpoint (currentLocation), HandleNewMessage);
                    }
                    currentLocation = location;
                    if (!(currentLocation is MainUILocation)) {
                        imService.Subscribe (new PresenceEndpoint (currentLocation), HandleNewMessage);
                    }
                } catch (Exception) {
                }
                ResendPresence ();
            });
        }

        /// <summary>
        /// An unknown employee gets an Offline placeholder at the main UI, stored in the cache, so
        /// later calls return the same object.
        /// </summary>
        public PresenceDescriptor GetPresence (int employeeId)
        {
            PresenceDescriptor result = null;
            lock (sync) {
                if (!cache.TryGetValue (employeeId, out result)) {
                    result = new PresenceDescriptor {
                        EmployeeId = employeeId,
                        State = PresenceState.Offline,
                        Location = MainUILocation.Instance,
                        UpdateTime = DateTime.UtcNow,
                    };
                    cache [result.EmployeeId] = result;
                }
            }
            return result;
        }

        /// <summary>
        /// The location parameter only chooses where to send; the descriptor always carries
        /// currentLocation. The local state is cached with an immediate event, then sent only once
        /// initialized, while messaging is online and the target is not the main UI.
        /// </summary>
        private void SetPresenceInternal (PresenceState presenceState, IAppLocation location = null)
        {
            if (location == null) {
                location = currentLocation;
            }
            // The state is stored even before the directory is loaded, so ResendPresence can
            // broadcast it later.
            currentState = presenceState;
            if (dirService.CurrentState == DirectoryServiceState.Uninitialized) {
                return;
            }
            var presenceDescriptor = new PresenceDescriptor {
                EmployeeId = dirService.GetSelf ().Id,
                State = presenceState,
                Location = currentLocation,
                UpdateTime = DateTime.UtcNow,
            };
            CachePresence (presenceDescriptor, immediateEvent: true);
            if (!initialized || (imService.CurrentState != InstantMessagingServiceState.Online)) {
                return;
            }
            var presenceMessage = JsonConvert.SerializeObject (presenceDescriptor);
            if (location is MainUILocation) {
                return;
            } else {
                imService.Send (new PresenceEndpoint (location), new InstantMessage { Payload = presenceMessage }, false);
            }
        }

        /// <summary>
        /// Republishes currentState to currentLocation, for example after a messaging state change
        /// or a location change.
        /// </summary>
        private void ResendPresence ()
        {
            if (!initialized) {
                return;
            }
            SetPresenceInternal (currentState);
        }

        /// <summary>
        /// Drops the update entirely unless the foreground prerequisites hold. The descriptor
        /// always replaces the cached one and is queued for reporting when immediate, new, or
        /// different in raw state or location path. Setting Enabled on a timer that is already
        /// running does not restart it, so queued updates share the current three-second window.
        /// </summary>
        private void CachePresence (PresenceDescriptor descriptor, bool immediateEvent)
        {
            if (!CheckRunDependencies ()) {
                return;
            }
            lock (sync) {
                PresenceDescriptor oldItem = null;
                cache.TryGetValue (descriptor.EmployeeId, out oldItem);
                cache [descriptor.EmployeeId] = descriptor;
                if (!immediateEvent && (oldItem != null) && !oldItem.IsChanged (descriptor)) {
                    return;
                }
                newItems [descriptor.EmployeeId] = descriptor;
            }
            if (immediateEvent) {
                RaiseEvent ();
            } else {
                eventTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Takes and clears the pending items under the lock, maps them to directory employees
        /// while dropping ids the directory does not return, and raises the event via ClTask.Run
        /// outside the lock. The list can be empty when the timer fires after an immediate event
        /// has already drained it.
        /// </summary>
        private void RaiseEvent ()
        {
            List<PresenceDescriptor> presences = null;
            lock (sync) {
                eventTimer.Stop ();
                presences = newItems.Values.ToList ();
                newItems.Clear ();
            }
            var ev = employeeUpdate;
            if (ev != null) {
                var args = new EmployeeUpdateEventArgs {
                    Employees = presences
                    .Select (d => dirService.GetEmployeeById (d.EmployeeId))
                    .Where (e => e != null)
                    .ToList ()
                };
                ClTask.Run (() => ev (this, args));
            }
        }

        /// <summary>
        /// Starting an activity runs the flag's chain, and stopping it finishes the chain.
        /// </summary>
        private void SignalAction (IAppLocation location, bool isActionInProgress, PresenceState actionFlag, TimeSpan timeout)
        {
            var status = CreateAutoResetStatus (actionFlag, location, timeout);
            if (isActionInProgress) {
                status.RunChain ();
            } else {
                status.FinishChain ();
            }
        }

        /// <summary>
        /// Reuses the flag's chain while the location instance is the same; for a different
        /// instance the old chain is finished and disposed first. The new chain's first action sets
        /// the flag and publishes, its second clears the flag and publishes, and both delays are
        /// the flag's timeout.
        /// </summary>
        private ChainedAction CreateAutoResetStatus (PresenceState state, IAppLocation location, TimeSpan resetDelay)
        {
            Tuple<IAppLocation, ChainedAction> chain = null;
            activityActions.TryGetValue (state, out chain);
            if ((chain != null) && (chain.Item1 != location)) {
                chain.Item2.FinishChain ();
                chain.Item2.Dispose ();
                chain = null;
            }
            if (chain == null) {
                chain = Tuple.Create (
                    location,
                    new ChainedAction (
                        () =>
                    mTaskFactory.StartNewSync (
                        () => {
                            // The flag is OR-ed into currentState, so typing or speaking sits on
                            // top of the state set through SetPresence.
                            currentState |= state;
                            SetPresenceInternal (currentState, location);
                        }),
                        () =>
                    mTaskFactory.StartNewSync (
                        () => {
                            currentState &= ~state;
                            SetPresenceInternal (currentState, location);
                        }),
                        resetDelay,
                        resetDelay
                    )
                );
                activityActions [state] = chain;
            }
            return chain.Item2;
        }
    }
}

namespace IxveZa
{
	/// <summary>
	/// Path becomes part of the location's presence topic and is what IsChanged compares.
	/// </summary>
	public interface IAppLocation
	{
		Uri Url { get; }
		string Path { get; }
	}

	public interface IPresenceService
	{
		event EventHandler<EmployeeUpdateEventArgs> EmployeeUpdate;

		/// <summary>
		/// With no location given, presence is sent to the current location.
		/// </summary>
		System.Threading.Tasks.Task SetPresence(PresenceState presenceState, IAppLocation location = null);
		System.Threading.Tasks.Task SignalTyping(IAppLocation location, bool isTyping);
		System.Threading.Tasks.Task SignalSpeaking(IAppLocation location, bool isSpeaking);
		PresenceDescriptor GetPresence(int employeeId);
		System.Threading.Tasks.Task SetLocation(IAppLocation location);
	}
}
