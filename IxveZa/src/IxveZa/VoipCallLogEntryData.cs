using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// One one-to-one call as the backend logs it, already seen from the signed-in employee's
	/// side: the other party and the direction.
	/// </summary>
	public class VoipCallLogEntryData
	{
		public VoipCallLogEntryData()
		{
		}

		[JsonProperty("call_id")]
		public string CallId { get; set; }

		[JsonProperty("peer_id")]
		public int PeerId { get; set; }

		[JsonProperty("call_type")]
		public CallType CallType { get; set; }

		/// <summary>
		/// Unix time in seconds.
		/// </summary>
		[JsonProperty("start_time")]
		public long StartTime { get; set; }

		/// <summary>
		/// Seconds in call; 0 for a call that was never answered.
		/// </summary>
		[JsonProperty("duration")]
		public int Duration { get; set; }
	}
}
