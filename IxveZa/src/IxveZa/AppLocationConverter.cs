using System;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// An IAppLocation as its URL string ("quavotix://app/conv/42"); read back through
	/// AppLocationBase.Parse, so anything that is not a conversation comes back as MainUILocation.
	/// </summary>
	public class AppLocationConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(IAppLocation).IsAssignableFrom(objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var location = value as IAppLocation;
			if (location == null) {
				writer.WriteNull();
			} else {
				writer.WriteValue(location.Url.OriginalString);
			}
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null) {
				return null;
			}
			return AppLocationBase.Parse(Convert.ToString(reader.Value));
		}
	}
}
