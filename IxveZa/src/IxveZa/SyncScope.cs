/*
 * Tracks whether a slice of synced data is stale and decides when to raise RequiresSync. Marking a
 * scope dirty raises the event at once if the scope is active or its inactive delay is zero;
 * otherwise a one-shot timer raises it after the delay. Activating a dirty scope, or dropping its
 * delay to zero, also raises it. MarkClean clears the flag and stops any pending timer. Subclasses
 * only decide which messages touch them: by scope name prefix, by entity type or by a single
 * entity id.
 */
using System;
using System.Timers;

namespace IxveZa
{
	public abstract class SyncScope : ISyncScope
	{
		private Timer timer;

		protected string scopeName;

		public static class ScopeNames
		{
			public const string Directory = "sync/dir";
		}


		TimeSpan inactiveRefreshDelay;
		bool isDirty;
		bool isActive;

		public SyncScope ()
		{
			isDirty = false;
			isActive = false;
		}

		public abstract bool MatchesSyncMessage (SyncMessage message);

		/// <summary>
		/// Starts with an empty handler so raising it needs no null check; each subscriber is
		/// wrapped weakly, and the wrapper gets a callback that removes it from this field.
		/// </summary>
		EventHandler<EventArgs> mRequiresSync = (a, b) => { };
		public event EventHandler<EventArgs> RequiresSync
		{
			add
			{
				mRequiresSync += WeakEventHandler<EventArgs>.Create(value, h => mRequiresSync -= h);
			}
			remove
			{
				mRequiresSync -= WeakEventHandler<EventArgs>.EventFindWeakHandler (mRequiresSync, value);
			}
		}

		public string ScopeName
		{
			get { return scopeName; }
		}

		public bool RequiresInstantSync
		{
			get
			{
				// The delay defaults to TimeSpan.Zero, so a scope whose delay was never set counts
				// as instant even when inactive.
				return isActive || inactiveRefreshDelay == TimeSpan.Zero;
			}
		}

		public bool BelongsToScope (string scopeName)
		{
			// Prefix test on this scope's own name: "sync/dir" belongs to "sync" and to
			// "sync/dir", but not to "sync/dir/x".
			return this.scopeName.StartsWith (scopeName);
		}



		public bool IsDirty
		{
			get { return isDirty; }
		}

		public TimeSpan InactiveRefreshDelay
		{
			get
			{
				return inactiveRefreshDelay; 
			}
			set
			{
				if (inactiveRefreshDelay == value)
				{
					return;
				}
				inactiveRefreshDelay = value;

				if (timer != null)
				{
					if (inactiveRefreshDelay == TimeSpan.Zero)
					{
						timer.Stop ();
					}
					else
					{
						timer.Interval = inactiveRefreshDelay.TotalMilliseconds;
					}
				}

				// Dropping the delay to zero while dirty and inactive refreshes now, since the
				// timer was just stopped.
				if (!isActive &&
					isDirty &&
					inactiveRefreshDelay == TimeSpan.Zero)
				{
					OnRequiresRefresh ();
				}
			}
		}

		public void MarkDirty()
		{
			isDirty = true;

			if (isActive || InactiveRefreshDelay == TimeSpan.Zero)
			{
				OnRequiresRefresh ();
			}
			else
			{
				InitTimer ();

				// Stop followed by Start restarts the countdown, so repeated changes within the
				// delay keep pushing the refresh back.
				timer.Stop ();
				timer.Start ();
			}
		}

		public void MarkClean()
		{
			isDirty = false;

			if (timer != null)
			{
				timer.Stop ();
			}
		}

		void InitTimer()
		{
			if (timer != null)
			{
				return;
			}

			timer = new Timer ();
			// One-shot: each MarkDirty leads to at most one Elapsed event.
			timer.AutoReset = false;
			timer.Interval = inactiveRefreshDelay.TotalMilliseconds;
			timer.Elapsed += HandleTimerElapsed;
		}

		/// <summary>
		/// Elapsed fires on a thread-pool thread, so RequiresSync handlers may run off the caller's
		/// thread.
		/// </summary>
		void HandleTimerElapsed (object sender, ElapsedEventArgs e)
		{
			OnRequiresRefresh ();
		}

		public bool IsActive
		{
			get
			{
				return isActive;
			}
			set
			{
				if (isActive == value)
				{
					return;
				}

				isActive = value;

				// Deactivating starts no timer; only a later MarkDirty does.
				if (isActive && isDirty)
				{
					OnRequiresRefresh ();
				}
			}
		}

		void OnRequiresRefresh()
		{
			if (timer != null)
			{
				timer.Stop ();
			}

			mRequiresSync (this, EventArgs.Empty);
		}

	}

	public class SyncScopeDirectory : SyncScope
	{
		public SyncScopeDirectory()
		{
			scopeName = ScopeNames.Directory;
		}

		public override bool MatchesSyncMessage (SyncMessage message)
		{
			return BelongsToScope (message.ScopeName);
		}
			
	}

	public class SyncScopeGroupList : SyncScopeDirectory
	{
		public SyncScopeGroupList()
		{
		}

		public override bool MatchesSyncMessage (SyncMessage message)
		{
			// Any group action matches, whatever its id.
			return message.ContainsType (SyncUpdateEntityType.Group);
		}
	}

	public class SyncScopeGroup : SyncScopeDirectory
	{
		int groupId;

		public SyncScopeGroup(int groupId)
		{
			this.groupId = groupId;
		}

		public override bool MatchesSyncMessage (SyncMessage message)
		{
			return message.ContainsObject (SyncUpdateEntityType.Group, groupId);
		}
	}

	public class SyncScopeEmployeeList : SyncScopeDirectory
	{
		public SyncScopeEmployeeList()
		{
		}

		public override bool MatchesSyncMessage (SyncMessage message)
		{
			return message.ContainsType (SyncUpdateEntityType.Employee);
		}
	}

	public class SyncScopeEmployee : SyncScopeDirectory
	{
		int employeeId;

		public SyncScopeEmployee(int employeeId)
		{
			this.employeeId = employeeId;
		}

		public override bool MatchesSyncMessage(SyncMessage message)
		{
			return message.ContainsObject (SyncUpdateEntityType.Employee, employeeId);
		}
	}
}
