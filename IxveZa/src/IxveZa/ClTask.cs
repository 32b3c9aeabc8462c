using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxveZa
{
	/// <summary>
	/// Work off the calling thread, on the thread pool.
	/// </summary>
	public static class ClTask
	{
		/// <summary>
		/// Exceptions from the action are held in the returned task, not thrown here.
		/// </summary>
		public static Task Run (Action action)
		{
			return Task.Run (action);
		}

		/// <summary>
		/// If the token is already cancelled, the task ends cancelled without running the action.
		/// </summary>
		public static Task Run (Action action, CancellationToken cancellationToken)
		{
			return Task.Run (action, cancellationToken);
		}

		public static Task<T> Run<T> (Func<T> function)
		{
			return Task.Run (function);
		}

		public static Task<T> Run<T> (Func<T> function, CancellationToken cancellationToken)
		{
			return Task.Run (function, cancellationToken);
		}
	}
}
