using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// A request body: its keys and values are sent as one JSON object.
	/// </summary>
	public class BackendRequestData : Dictionary<string, object>
	{
	}
}
