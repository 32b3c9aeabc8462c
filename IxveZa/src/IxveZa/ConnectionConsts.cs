using System;

namespace IxveZa
{
	/// <summary>
	/// Server addresses. They are settings of the process: QUAVOTIX_HTTP (the backend API) and
	/// QUAVOTIX_MQTT (the broker), which by default point the Local environment at this machine.
	/// </summary>
	public static class ConnectionConsts
	{
		static Uri Setting (string name, string localDefault)
		{
			return new Uri (Environment.GetEnvironmentVariable (name) ?? localDefault);
		}

		public static Uri ApiUri { get { return Setting ("QUAVOTIX_HTTP", "http://127.0.0.1:8080/"); } }
		public static Uri MQTTUri { get { return Setting ("QUAVOTIX_MQTT", "tcp://127.0.0.1:1883"); } }
		public static Uri StaticUri { get { return new Uri (ApiUri, "static/"); } }
		public static Uri TurnUri { get { return new Uri ("turn://" + MQTTUri.Host); } }
		public static Uri AppDownloadUri { get { return new Uri (ApiUri, "download"); } }
	}
}
