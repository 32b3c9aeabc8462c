using System;
using System.Threading;

namespace IxveZa
{
	/// <summary>
	/// An activity flag that resets itself. RunChain starts the chain (onStart) or keeps it alive;
	/// once it has run for half the repeat interval, onStart runs again so the state sent to others
	/// stays fresh. Without a RunChain for the idle timeout the chain finishes (onFinish) by itself.
	/// The callbacks run outside the lock, so they may wait on other threads.
	/// </summary>
	public class ChainedAction : IDisposable
	{
		private readonly Action mOnStart;
		private readonly Action mOnFinish;
		private readonly TimeSpan mRepeatInterval;
		private readonly TimeSpan mIdleTimeout;
		private readonly object mSync = new object();
		private Timer mTimer;
		private bool mRunning;
		private bool mDisposed;
		private DateTime mLastStart;

		public ChainedAction(Action onStart, Action onFinish, TimeSpan repeatInterval, TimeSpan idleTimeout)
		{
			mOnStart = onStart;
			mOnFinish = onFinish;
			mRepeatInterval = repeatInterval;
			mIdleTimeout = idleTimeout;
			mTimer = new Timer(s => FinishChain(), null, Timeout.Infinite, Timeout.Infinite);
		}

		public void RunChain()
		{
			bool start;
			lock (mSync) {
				if (mDisposed) {
					return;
				}
				var now = DateTime.UtcNow;
				start = !mRunning || now - mLastStart >= TimeSpan.FromTicks(mRepeatInterval.Ticks / 2);
				if (start) {
					mLastStart = now;
				}
				mRunning = true;
				mTimer.Change(mIdleTimeout, Timeout.InfiniteTimeSpan);
			}
			if (start) {
				mOnStart();
			}
		}

		public void FinishChain()
		{
			lock (mSync) {
				if (!mRunning) {
					return;
				}
				mRunning = false;
				if (!mDisposed) {
					mTimer.Change(Timeout.Infinite, Timeout.Infinite);
				}
			}
			mOnFinish();
		}

		public void Dispose()
		{
			lock (mSync) {
				if (mDisposed) {
					return;
				}
				mDisposed = true;
				mTimer.Dispose();
			}
		}
	}
}
