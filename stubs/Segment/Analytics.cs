// Stand-in for the Segment analytics SDK: it takes the calls the app makes and sends nothing.
using System.Collections.Generic;
using Segment.Model;

namespace Segment
{
	public static class Analytics
	{
		public static Client Client { get; private set; }

		public static void Initialize (string writeKey)
		{
			// Drops writeKey, which Segment's real client keeps.
			Client = new Client ();
		}
	}

	public class Client
	{
		public void Identify (string userId, Traits traits)
		{
		}

		public void Screen (string userId, string name, Options options)
		{
		}

		public void Track (string userId, string name, Options options)
		{
		}

		public void Track (string userId, string name, Properties properties, Options options = null)
		{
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
