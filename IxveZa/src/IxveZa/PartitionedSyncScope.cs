/*
 * Declares the sync contracts. Scopes have a name, active and dirty flags, and an inactive refresh
 * delay. Containers hold scopes. A service registers scopes and finds them by sync message or by
 * name. A synchronizer processes messages and syncs a single scope.
 */
using System;
using System.Collections.Generic;

namespace IxveZa
{
	public interface ISyncScope
	{
		event EventHandler<EventArgs> RequiresSync;
		bool RequiresInstantSync { get; }

		string ScopeName { get; }
		TimeSpan InactiveRefreshDelay { get; set; }
		
		bool IsActive { get; set; }
		bool IsDirty { get; }

		void MarkDirty();
		void MarkClean();
		bool MatchesSyncMessage(SyncMessage message);
		bool BelongsToScope(string scopeName);
	}

	public interface ISyncScopeContainer : IDisposable
	{
		bool IsActive { get; set; }
		IEnumerable<ISyncScope> SyncScopes { get; }
		void AddSyncScope(ISyncScope scope);
		void RemoveSyncScope(ISyncScope scope);
	}

	public interface ISyncService
	{
		void RegisterScope(ISyncScope scope);
		void UnregisterScope(ISyncScope scope);

		IEnumerable<ISyncScope> GetScopes(SyncMessage syncMessage);
		IEnumerable<ISyncScope> GetScopes(string scopeName);
	}

	public interface ISynchronizer
	{
		void ProcessMessage(SyncMessage syncMessage);
		void SyncScope(ISyncScope scope);
	}
}
