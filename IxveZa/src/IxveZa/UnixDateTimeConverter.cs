using System;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// DateTime (or DateTime?) as seconds since 1970-01-01 UTC. Dates before 1970 are written as
	/// negative seconds, so DateTime.MinValue (the last-will presence) survives a round trip.
	/// </summary>
	public class UnixDateTimeConverter : JsonConverter
	{
		/// <summary>
		/// The offset of DateTime.MinValue from this epoch is about -62135596800 s. Reads at or
		/// below that offset give MinValue.
		/// </summary>
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		private static readonly double MinSeconds = (DateTime.MinValue - Epoch).TotalSeconds;
		private static readonly double MaxSeconds = (DateTime.MaxValue - Epoch).TotalSeconds;

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(DateTime) || objectType == typeof(DateTime?);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value == null) {
				writer.WriteNull();
				return;
			}
			var date = (DateTime)value;
			// Unspecified is taken as UTC already. ToUniversalTime would treat it as local and
			// shift it.
			if (date.Kind != DateTimeKind.Unspecified) {
				date = date.ToUniversalTime();
			}
			// Floor, not a cast, so times before 1970 round down: -0.5 s is written as -1.
			writer.WriteValue((long)Math.Floor((date - Epoch).TotalSeconds));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			switch (reader.TokenType) {
			case JsonToken.Null:
				// Null is accepted only for DateTime?. A plain DateTime property rejects it.
				if (objectType == typeof(DateTime)) {
					throw new JsonSerializationException("Null for a DateTime");
				}
				return null;
			case JsonToken.Integer:
			case JsonToken.Float:
				// Clamping keeps AddSeconds from throwing on numbers beyond the DateTime range.
				var seconds = Math.Max(MinSeconds, Math.Min(MaxSeconds, Convert.ToDouble(reader.Value)));
				// MinValue is given Utc kind so that every result read here is UTC.
				return seconds <= MinSeconds ? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc) : Epoch.AddSeconds(seconds);
			case JsonToken.Date:
				// The reader may already have parsed a date string itself.
				return ((DateTime)reader.Value).ToUniversalTime();
			case JsonToken.String:
				return DateTime.Parse((string)reader.Value, System.Globalization.CultureInfo.InvariantCulture,
					System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
			default:
				throw new JsonSerializationException("Unexpected token for a unix time: " + reader.TokenType);
			}
		}
	}
}
