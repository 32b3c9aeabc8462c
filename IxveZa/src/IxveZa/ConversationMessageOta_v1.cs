using System;
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
	/// <summary>
	/// A message as it travels (JSON, short keys) and as it is cached (table "messages"). The
	/// conversation id rides in the topic or the URL, so "cid" is often absent on the wire.
	/// </summary>
	[Table("messages")]
	public class ConversationMessageOta_v1
	{
		/// <summary>
		/// Values from Notification_Render_Snapshot up are notifications: shown, never cached.
		/// </summary>
		public enum Type
		{
			User_Text = 1,
			User_Media = 2,
			User_Location = 3,
			System_Text = 10,
			Group_Created = 20,
			Group_Members_Added = 21,
			Group_Members_Removed = 22,
			Group_Renamed = 23,
			Conf_Start = 30,
			Conf_End = 31,
			Conf_Log = 32,
			Notification_Render_Snapshot = 100
		}

		public ConversationMessageOta_v1() {}

		[Column("_cid")][Indexed(Name = "ux_messages_cid_id", Order = 1, Unique = true)]
		[JsonProperty("cid", NullValueHandling = NullValueHandling.Ignore)]
		public string ConversationId { get; set; }
		[Column("id")][Indexed(Name = "ux_messages_cid_id", Order = 2, Unique = true)]
		[JsonProperty("id")]
		public string Id { get; set; }
		[Column("f")][JsonProperty("f")]
		public Type MessageType { get; set; }
		[Column("ds")][JsonProperty("ds")]
		public DateTime DateSent { get; set; }
		[Column("aid")][JsonProperty("aid")]
		public string AuthorId { get; set; }
		[Column("ae")][JsonProperty("ae")]
		public string AuthorEmail { get; set; }
		[Column("v")][JsonProperty("v")]
		public int Version { get; set; }
		[Ignore][JsonProperty("p")]
		public JObject Payload { get; set; }
		/// <summary>
		/// SQLite has no JSON column type, so the payload is stored as its text.
		/// </summary>
		[Column("p")][JsonIgnore]
		public string PayloadJson {
			get { return Payload == null ? null : Payload.ToString(Formatting.None); }
			set { Payload = string.IsNullOrEmpty(value) ? null : JObject.Parse(value); }
		}
		[Column("r")][JsonProperty("r")]
		public string Transport { get; set; }

		public ConversationMessageOta_v1 Copy()
		{
			var copy = (ConversationMessageOta_v1)MemberwiseClone();
			copy.Payload = Payload == null ? null : (JObject)Payload.DeepClone();
			return copy;
		}
	}
}
