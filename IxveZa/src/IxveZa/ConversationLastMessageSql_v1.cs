/*
 * Maps a conversation's last message to a row of the SQLite last_messages table. The row is keyed
 * by conversation id, so each conversation holds at most one row. FromOta and ToOta copy the same
 * nine fields in both directions. Payload is passed by reference, not cloned, so both objects
 * share one JObject.
 */
using System;

using SQLite;


using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace IxveZa
{
	[Table("last_messages")]
	public class ConversationLastMessageSql_v1
	{
		#region constructors
		
		/// <summary>
		/// sqlite-net needs a parameterless constructor to build rows from query results.
		/// </summary>
		public ConversationLastMessageSql_v1() {}
		
		#endregion
		
		[Column("_cid")][PrimaryKey]
		public string ConversationId { get; set; }
		[Column("id")]
		public string Id { get; set; }
		[Column("f")]
		public ConversationMessageOta_v1.Type MessageType { get; set; }
		[Column("ds")]
		public DateTime DateSent { get; set; }
		[Column("aid")]
		public string AuthorId { get; set; }
		[Column("ae")]
		public string AuthorEmail { get; set; }
		[Column("v")]
		public int Version { get; set; }
		/// <summary>
		/// A JObject has no native SQLite column type, so the column holds its text (PayloadJson).
		/// </summary>
		[Ignore]
		public JObject Payload { get; set; }
		[Column("p")]
		public string PayloadJson {
			// The JSON is written without indentation, and a null Payload stores a null column.
			get { return Payload == null ? null : Payload.ToString(Formatting.None); }
			// Null and empty column text both give a null Payload. Any other text must parse as a
			// JSON object, or JObject.Parse throws.
			set { Payload = string.IsNullOrEmpty(value) ? null : JObject.Parse(value); }
		}
		[Column("r")]
		public string Transport { get; set; }
		
		internal static ConversationLastMessageSql_v1 FromOta(ConversationMessageOta_v1 ota)
		{
			return new ConversationLastMessageSql_v1()
			{
				ConversationId = ota.ConversationId,
				Id = ota.Id,
				MessageType = ota.MessageType,
				DateSent = ota.DateSent,
				AuthorId = ota.AuthorId,
				AuthorEmail = ota.AuthorEmail,
				Version = ota.Version,
				Payload = ota.Payload,
				Transport = ota.Transport
			};
		}
		
		internal static ConversationMessageOta_v1 ToOta(ConversationLastMessageSql_v1 sql)
		{
			return new ConversationMessageOta_v1()
			{
				ConversationId = sql.ConversationId,
				Id = sql.Id,
				MessageType = sql.MessageType,
				DateSent = sql.DateSent,
				AuthorId = sql.AuthorId,
				AuthorEmail = sql.AuthorEmail,
				Version = sql.Version,
				Payload = sql.Payload,
				Transport = sql.Transport
			};
		}
	}
}
