/*
 * Connects the instant-messaging channel to the registered sync scopes. It subscribes to a
 * per-company topic while initialized, the IM service is online and the app is in the foreground,
 * and drops the subscription in the background. Incoming messages from other users go to the
 * synchronizer chosen by scope name prefix, and scope RequiresSync events go to that same
 * synchronizer. Scopes are held as weak references under a lock, so each caller must keep its own
 * reference for a scope to stay registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	public class SyncService : ISyncService
	{
		IAuthenticationService authService;
		IDirectoryService dirService;
		IInstantMessagingService imService;

		/// <summary>
		/// Dead entries are skipped by the lookups and pruned by UnregisterScope.
		/// </summary>
		private List<WeakReference> scopes = new List<WeakReference>();

		object lockSync = new object ();

		DirectorySynchronizer dirSynchronizer;

		/// <summary>
		/// Held here, since scopes are registered weakly. Its zero delay makes every directory
		/// change refresh the directory at once.
		/// </summary>
		SyncScopeDirectory dirScope = new SyncScopeDirectory ();


		public SyncService(IAuthenticationService authService, IDirectoryService dirService, IInstantMessagingService imService)
		{
			this.authService = authService;
			this.imService = imService;
			this.dirService = dirService;

			AppServices.AppStateService.StateChange += HandleAppServiceStateChange;
			this.authService.StateChange += AuthService_HandleStateChange;
			this.imService.StateChange += HandleImServiceStateChange;

			dirSynchronizer = new DirectorySynchronizer (this);
			// Registered before ManageServiceState can subscribe, so the directory scope is
			// already listed when the first message arrives.
			RegisterScope (dirScope);

			Init ();
			ManageServiceState ();
		}

		bool initialized;

		void Init()
		{
			// initialized is only ever set to true; later calls just recheck the dependencies.
			if (CheckInitDependencies () && !initialized)
			{
				initialized = true;
			}
		}

		class SyncServiceImEndPoint : InstantMessagingEndpoint
		{
			public SyncServiceImEndPoint(int companyId)
			{
				Topic = string.Format ("/clem/sync/{0}", companyId);
			}
		}

		IInstantMessagingEndpoint DeriveEndpoint()
		{
			return new SyncServiceImEndPoint (dirService.GetSelf ().CompanyId);
		}

		bool subscribed = false;

		void ManageServiceState()
		{
			if (!initialized)
			{
				return;
			}

			// This needs only background permission, so a backgrounded app still reaches the
			// switch and unsubscribes.
			if (!CheckRunDependencies ())
			{
				return;
			}

			// Any other run mode leaves the subscription as it is.
			switch (AppServices.AppStateService.CurrentState.RunMode)
			{
				case AppRunMode.Background:
					if (subscribed)
					{
						var endpoint = DeriveEndpoint ();
						imService.Unsubscribe (endpoint, HandleInstantMessage);
						subscribed = false;
					}
					break;
				case AppRunMode.Foreground:
					if (!subscribed)
					{
						var endpoint = DeriveEndpoint ();
						imService.Subscribe (endpoint, HandleInstantMessage);
						subscribed = true;
					}
					break;
			}
		}

		void Deinit()
		{
			AppServices.AppStateService.StateChange -= HandleAppServiceStateChange;
			authService.StateChange -= AuthService_HandleStateChange;
			imService.StateChange -= HandleImServiceStateChange;
		}

		void AuthService_HandleStateChange (object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e)
		{
			AuthenticationServiceState newState = e.NewState;

			switch (newState)
			{
				case AuthenticationServiceState.LoggedIn:
					break;
				default:
					// Any state other than LoggedIn detaches all three state handlers, so the
					// service stops reacting to app and IM changes.
					Deinit ();
					break;
			}
		}

		bool CheckInitDependencies()
		{
			return AppServices.AppStateService.CanRun (AppRunMode.Foreground, false) &&
				imService.CurrentState == InstantMessagingServiceState.Online;
		}

		bool CheckRunDependencies()
		{
			return AppServices.AppStateService.CanRun (AppRunMode.Background, false) &&
				imService.CurrentState == InstantMessagingServiceState.Online;
		}

		void HandleAppServiceStateChange (object sender, ClServiceStateChangeEventArgs<AppState> e)
		{
			Init ();
			ManageServiceState ();
		}

		void HandleImServiceStateChange (object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
		{
			if (imService.CurrentState == InstantMessagingServiceState.Unavailable)
			{
				// The IM service is gone, so the flag is cleared without unsubscribing; the next
				// foreground check then subscribes again.
				subscribed = false;
			}
			else
			{
				Init ();
			}
			ManageServiceState ();
		}

		void HandleInstantMessage (object sender, InstantMessagingEventArgs args)
		{
			var syncMessage = SyncMessage.FromMessage (args.Message);

			// Messages written by the current user are ignored.
			if (syncMessage.AuthorId == dirService.GetSelf().Id)
			{
				return;
			}

			ISynchronizer syncher = GetSynchronizer (syncMessage.ScopeName);

			syncher.ProcessMessage (syncMessage);
		}

		ISynchronizer GetSynchronizer(string scopeName)
		{
			// "sync/dir" and "sync/dir/groups" both go to the directory synchronizer; any other
			// name throws ArgumentException, which then leaves the message or event handler that
			// called this.
			if (scopeName.StartsWith(SyncScopeDirectory.ScopeNames.Directory))
			{
				return dirSynchronizer;
			}

			throw new System.ArgumentException ("Unknown scope name", "scopeName");
		}

		void HandleScopeSyncRequest (object sender, EventArgs e)
		{
			var scope = (ISyncScope)sender;

			var syncher = GetSynchronizer (scope.ScopeName);

			syncher.SyncScope (scope);
		}

		public void RegisterScope(ISyncScope scope)
		{
			lock (lockSync)
			{
				scope.RequiresSync += HandleScopeSyncRequest;
				scopes.Add (new WeakReference (scope));
			}
		}

		public void UnregisterScope(ISyncScope scope)
		{
			lock (lockSync)
			{
				int i = 0;
				while (i < scopes.Count)
				{
					var wr = scopes [i];
					var s = (ISyncScope)wr.Target;
					// A collected scope is removed where it is found, and i is not advanced
					// because RemoveAt shifts the next entry into slot i.
					if (s == null)
					{ 
						scopes.RemoveAt (i);
						continue;
					}

					if (s == scope)
					{
						scope.RequiresSync -= HandleScopeSyncRequest;
						scopes.RemoveAt (i);
						// Only the first matching entry is removed, so a scope registered twice
						// keeps one registration.
						break;
					}

					++i;
				}
			}
		}

		public IEnumerable<ISyncScope> GetScopes (SyncMessage syncMessage)
		{
			lock (lockSync)
			{
				// ToList runs inside the lock, so callers iterate a snapshot rather than the live
				// list.
				return scopes
					.Select (r => (ISyncScope)r.Target)
					.Where (o => o != null && o.MatchesSyncMessage (syncMessage))
					.ToList ();
			}

		}

		public IEnumerable<ISyncScope> GetScopes (string scopeName)
		{
			lock (lockSync)
			{
				return scopes
					.Select (r => (ISyncScope)r.Target)
					.Where (o => o != null && o.BelongsToScope(scopeName))
					.ToList ();
			}
		}
	}
}
