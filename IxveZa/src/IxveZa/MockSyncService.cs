/*
 * ISyncService implementation that keeps no state: registering and unregistering do nothing, and
 * both GetScopes overloads return null rather than an empty sequence.
 */
using System.Collections.Generic;

namespace IxveZa
{
	public class MockSyncService : ISyncService
	{
		public MockSyncService ()
		{
		}

		public void RegisterScope(ISyncScope scope)
		{
		}

		public void UnregisterScope(ISyncScope scope)
		{
		}

		public IEnumerable<ISyncScope> GetScopes (SyncMessage syncMessage)
		{
			return null;
		}

		public IEnumerable<ISyncScope> GetScopes (string scopeName)
		{
			return null;
		}
	}
}
