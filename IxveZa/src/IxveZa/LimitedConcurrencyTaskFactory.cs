using System;
using System.Threading.Tasks;

namespace IxveZa
{
	/// <summary>
	/// Runs at most maxDegree of its tasks at a time, in the order they were queued.
	/// </summary>
	public class LimitedConcurrencyTaskFactory : TaskFactory
	{
		public LimitedConcurrencyTaskFactory (int maxDegree)
			: base (new ConcurrentExclusiveSchedulerPair (TaskScheduler.Default, maxDegree).ConcurrentScheduler)
		{
		}

		/// <summary>
		/// Queues the action and waits for it. Called from one of this factory's own tasks it runs
		/// at once instead, since waiting there for a free slot would never end.
		/// </summary>
		public void StartNewSync (Action action)
		{
			if (TaskScheduler.Current == Scheduler)
				action ();
			else
				StartNew (action).GetAwaiter ().GetResult ();
		}
	}
}
