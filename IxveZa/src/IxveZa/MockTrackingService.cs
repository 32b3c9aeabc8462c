/*
 * Accepts every tracking call and records nothing. AddDefaultProperties hands back the same object
 * it receives, adding no properties.
 */
using Segment;
using Segment.Model;
using System.Collections.Generic;

namespace IxveZa {
	public class MockTrackingService : ITrackingService {
		public MockTrackingService ()
		{
		}


		public void Identify (IClUser user, ClEmployee selfEmployee)
		{
		}

		public void View (string name)
		{
		}

		public void Event (string name)
		{
		}

		public void Event (string name, Properties args)
		{
		}

		public void Error (string name, string message)
		{
		}

		public Dictionary<string, object> AddDefaultProperties (Properties p)
		{
			return p;
		}
	}
}
