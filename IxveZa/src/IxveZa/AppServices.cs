using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxveZa
{
	/// <summary>
	/// Service locator. Each service is created on first use, after the services its constructor
	/// takes, and kept here by a strong reference: ClServiceBase holds its subscribers only
	/// weakly, so a service nothing references would stop hearing state changes.
	/// </summary>
	public static class AppServices
	{
		static readonly object sync = new object ();

		static IAppStateService appStateService;
		static IBackendClient backendClient;
		static IAuthenticationService authService;
		static IDirectoryService directoryService;
		static IInstantMessagingService instantMessagingService;
		static IInboxService inboxService;
		static IPresenceService presenceService;
		static IVoipService voipService;
		static VoipConferenceService voipConferenceService;
		static SyncService syncService;
		static ICalendarService calendarService;
		static IDeviceContactService deviceContactService;
		static ILocalizationService localizationService;
		static ITrackingService trackingService;
		static TaskScheduler mainThreadScheduler;

		static T Get<T> (ref T service, Func<T> create) where T : class
		{
			if (service == null) {
				// The lock is re-entrant, so a constructor may ask for the services it needs.
				lock (sync) {
					if (service == null)
						service = create ();
				}
			}
			return service;
		}

		public static IAppStateService AppStateService { get { return Get (ref appStateService, () => new AppStateService ()); } }
		public static IBackendClient BackendClient { get { return Get (ref backendClient, () => new ClBackendClient ()); } }
		public static IAuthenticationService AuthService { get { return Get (ref authService, () => new ClAuthenticationService (BackendClient)); } }
		public static IDirectoryService DirectoryService { get { return Get (ref directoryService, () => new ClDirectoryService (AuthService, BackendClient)); } }
		public static IInstantMessagingService InstantMessagingService { get { return Get (ref instantMessagingService, () => new InstantMessagingService (AuthService, DirectoryService)); } }
		public static IInboxService InboxService { get { return Get (ref inboxService, () => new InboxService (AuthService, DirectoryService, InstantMessagingService, BackendClient)); } }
		public static IPresenceService PresenceService { get { return Get (ref presenceService, () => new PresenceService (AuthService, DirectoryService, InstantMessagingService)); } }
		public static IVoipService VoipService { get { return Get (ref voipService, () => new VoipService (AuthService, DirectoryService, InstantMessagingService)); } }
		public static VoipConferenceService VoipConferenceService { get { return Get (ref voipConferenceService, () => new VoipConferenceService (AuthService, DirectoryService, InstantMessagingService, BackendClient, InboxService)); } }
		public static SyncService SyncService { get { return Get (ref syncService, () => new SyncService (AuthService, DirectoryService, InstantMessagingService)); } }
		public static ICalendarService CalendarService { get { return Get (ref calendarService, () => new ClAndroidCalendarService ()); } }
		public static IDeviceContactService DeviceContactService { get { return Get (ref deviceContactService, () => new ClAndroidDeviceContactService ()); } }
		public static ILocalizationService LocalizationService { get { return Get (ref localizationService, () => new ClLocalizationService ()); } }
		public static ITrackingService TrackingService { get { return Get (ref trackingService, () => new ClTrack ()); } }

		/// <summary>
		/// The main thread's scheduler once MainThreadInit has run there; before that (and in a
		/// process with no main thread) the default scheduler.
		/// </summary>
		public static TaskScheduler MainThreadScheduler { get { return mainThreadScheduler ?? TaskScheduler.Default; } }

		public static void MainThreadInit ()
		{
			if (SynchronizationContext.Current != null)
				mainThreadScheduler = TaskScheduler.FromCurrentSynchronizationContext ();
		}

		public static ClEnvironment Environment { get; set; } = ClEnvironment.Local;

		public static Logger Log { get { return Logger.Default; } }

		/// <summary>
		/// Signs out, then builds anew the services that tore themselves down on leaving LoggedIn
		/// (they never subscribe again), so they hear the next sign-in.
		/// </summary>
		public static void Logout ()
		{
			AuthService.Logout ();
			lock (sync) {
				instantMessagingService = null;
				inboxService = null;
				presenceService = null;
				voipService = null;
				voipConferenceService = null;
				syncService = null;
				_ = new object[] { InstantMessagingService, InboxService, PresenceService, VoipService, VoipConferenceService, SyncService };
			}
		}
	}
}
