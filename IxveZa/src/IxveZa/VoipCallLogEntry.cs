using System;

namespace IxveZa
{
	public class VoipCallLogEntry
	{
		public VoipCallLogEntry(VoipCallLogEntryData data)
		{
			Data = data;
		}

		public VoipCallLogEntryData Data { get; private set; }

		public string CallId { get { return Data.CallId; } }
		public int PeerId { get { return Data.PeerId; } }
		public CallType CallType { get { return Data.CallType; } }
		/// <summary>
		/// Data.StartTime is in seconds since 1970. DateTime.UnixEpoch has Utc kind.
		/// </summary>
		public DateTime StartTime { get { return DateTime.UnixEpoch.AddSeconds(Data.StartTime); } }
		public TimeSpan Duration { get { return TimeSpan.FromSeconds(Data.Duration); } }

		/// <summary>
		/// The status line of the call, e.g. "Outgoing call, 2:05".
		/// </summary>
		public override string ToString()
		{
			// Minutes are not capped at 60: 3725 s gives "62:05".
			string duration = string.Format("{0}:{1:00}", (int)Duration.TotalMinutes, Duration.Seconds);
			switch (CallType)
			{
				case CallType.Incoming:
					return "Incoming call, " + duration;
				case CallType.Outgoing:
					// An outgoing call with a duration of 0 is shown without a time.
					return Data.Duration > 0 ? "Outgoing call, " + duration : "Outgoing call";
				case CallType.Missed:
					return "Missed call";
				// Any other CallType counts as still running.
				default:
					return "Call in progress";
			}
		}
	}
}
