using System;
using System.Diagnostics;

namespace IxveZa
{
	/// <summary>
	/// Times a block of work: dispose the context at the block's end to log how long it took.
	/// </summary>
	public class PerfMonitor
	{
		public static readonly PerfMonitor Instance = new PerfMonitor();

		public IDisposable CreateContext(object owner, string name)
		{
			return new Context(owner, name);
		}

		class Context : IDisposable
		{
			readonly Stopwatch watch = Stopwatch.StartNew();
			readonly string name;

			public Context(object owner, string name)
			{
				this.name = owner == null ? name : owner.GetType().Name + ": " + name;
			}

			public void Dispose()
			{
				Clog.Debug("{0} took {1} ms", name, watch.ElapsedMilliseconds);
			}
		}
	}
}
