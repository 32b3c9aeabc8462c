/*
 * Turns incoming directory sync messages into refreshes. It gets the matching scopes from the sync
 * service, then either cleans them all and reloads the directory at once, or marks each one dirty
 * so that it refreshes later.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	public class DirectorySynchronizer : ISynchronizer
	{
		ISyncService service;

		public DirectorySynchronizer(ISyncService service)
		{
			this.service = service;
		}

		void PerformRefresh(IEnumerable<ISyncScope> scopes)
		{
			foreach (var scope in scopes)
			{
				scope.MarkClean ();
			}
			AppServices.DirectoryService.RefreshDataAsync ();
		}

		public void ProcessMessage(SyncMessage syncMessage)
		{
			var scopes = service.GetScopes(syncMessage);

			// One scope that needs an instant sync is enough to refresh for the whole matched set.
			if (scopes.Any(s => s.RequiresInstantSync))
			{
				PerformRefresh (scopes);
			}
			else
			{
				foreach (var scope in scopes)
				{
					scope.MarkDirty ();
				}
			}
		}

		public void SyncScope (ISyncScope scope)
		{
			var scopes = service.GetScopes (SyncScopeDirectory.ScopeNames.Directory);
		}
	}
}
