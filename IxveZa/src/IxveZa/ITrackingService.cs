using System.Collections.Generic;
using Segment.Model;

namespace IxveZa
{
	/// <summary>
	/// Properties passed with events are merged with the defaults by AddDefaultProperties.
	/// </summary>
	public interface ITrackingService
	{
		void Identify (IClUser user, ClEmployee self);
		void View (string name);
		void Event (string name);
		void Event (string name, Properties properties);
		void Error (string name, string message);
		Dictionary<string, object> AddDefaultProperties (Properties p);
	}
}
