// Stand-in for the Segment analytics SDK: it records the calls the app makes and sends nothing.
using System.Collections.Generic;
using Segment.Model;

namespace Segment
{
	public static class Analytics
	{
		public static Client Client { get; private set; }

		public static void Initialize (string writeKey)
		{
			Client = new Client ();
		}
	}

	public class Client
	{
		public readonly List<string> Recorded = new List<string> ();

		public void Identify (string userId, Traits traits)
		{
			Record ("identify", userId, null);
		}

		public void Screen (string userId, string name, Options options)
		{
			Record ("screen", userId, name);
		}

		public void Track (string userId, string name, Options options)
		{
			Record ("track", userId, name);
		}

		public void Track (string userId, string name, Properties properties, Options options = null)
		{
			Record ("track", userId, name);
		}

		void Record (string kind, string userId, string name)
		{
			lock (Recorded)
				Recorded.Add (kind + " " + userId + " " + name);
		}
	}
}

namespace Segment.Model
{
	public class Properties : Dictionary<string, object> { }
	public class Traits : Dictionary<string, object> { }
	public class Context : Dictionary<string, object> { }

	public class Options
	{
		public Context Context { get; } = new Context ();
	}
}
