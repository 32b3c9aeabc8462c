using System;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// Employee EmployeeId has read the conversation up to message MessageId, sent at DateRead.
	/// </summary>
	public class ReadReceipt
	{
		public ReadReceipt()
		{
		}

		[JsonProperty("eid")]
		public int EmployeeId { get; set; }

		[JsonProperty("mid")]
		public string MessageId { get; set; }

		[JsonProperty("date_read")]
		public DateTime DateRead { get; set; }
	}
}
