using System.Globalization;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// Payload {"lat": latitude, "lng": longitude}.
	/// </summary>
	public class UserLocationMessage : UserMessageShell
	{
		internal UserLocationMessage(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		/// <summary>
		/// A missing or null coordinate reads as 0.
		/// </summary>
		public double Latitude { get { return Payload.Value<double?>("lat") ?? 0; } }
		public double Longitude { get { return Payload.Value<double?>("lng") ?? 0; } }

		public override string GetText()
		{
			// Invariant culture, at most five decimals: 52.520008 shows as "52.52001".
			return string.Format(CultureInfo.InvariantCulture, "[location {0:0.#####}, {1:0.#####}]", Latitude, Longitude);
		}

		public static UserLocationMessage CreateOutbound(IConversation conv, ClEmployee author, double latitude, double longitude)
		{
			// The payload keys lat and lng are the ones the Latitude and Longitude properties read
			// back.
			var message = new UserLocationMessage(CreateOutboundOta(conv, author, ConversationMessageOta_v1.Type.User_Location,
				new JObject { { "lat", latitude }, { "lng", longitude } }));
			message.Conversation = conv;
			return message;
		}
	}
}
