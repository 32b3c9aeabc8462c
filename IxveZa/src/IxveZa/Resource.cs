namespace IxveZa
{
	/// <summary>
	/// The library's resource ids. The app's generated Resource class sets them to its own values
	/// at start (Resource.UpdateIdValues).
	/// </summary>
	public class Resource
	{
		public class Raw
		{
			public static int disconnected;
			public static int dropped;
			public static int incoming;
			public static int US_ringback_tone;
		}

		public class String
		{
			public static int library_name;
		}
	}
}
