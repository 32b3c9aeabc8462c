using System;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// This user's read state of one conversation.
	/// </summary>
	public class ConversationReaderInfo
	{
		public ConversationReaderInfo()
		{
		}

		[JsonProperty("date_read")]
		public DateTime DateRead { get; set; }

		[JsonProperty("num_unread")]
		public int NumUnread { get; set; }
	}
}
