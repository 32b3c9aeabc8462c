using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// The one JSON configuration for the wire and the caches: dates as ISO 8601 in UTC.
	/// </summary>
	public static class Serializer
	{
		public static readonly JsonSerializerSettings SerializerSettings = new JsonSerializerSettings {
			DateTimeZoneHandling = DateTimeZoneHandling.Utc
		};

		public static readonly JsonSerializer DefaultSerializer = JsonSerializer.Create (SerializerSettings);

		public static string SerializeObject (object value)
		{
			return JsonConvert.SerializeObject (value, SerializerSettings);
		}

		public static T DeserializeObject<T> (string json)
		{
			return JsonConvert.DeserializeObject<T> (json, SerializerSettings);
		}
	}
}
