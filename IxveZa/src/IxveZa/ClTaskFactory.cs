using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxveZa
{
	public class ClTaskFactory : TaskFactory
	{
		public static readonly ClTaskFactory Default = new ClTaskFactory ();

		/// <summary>
		/// No cancellation and default options, on the given scheduler.
		/// </summary>
		public Task StartNew (Action action, TaskScheduler scheduler)
		{
			return StartNew (action, CancellationToken.None, TaskCreationOptions.None, scheduler);
		}
	}
}
