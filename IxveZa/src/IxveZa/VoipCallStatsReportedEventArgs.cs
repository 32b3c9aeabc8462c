using System;

namespace IxveZa
{
	/// <summary>
	/// Raised after a stats report was read; the values are on the call's VoipCallStats.
	/// </summary>
	public class VoipCallStatsReportedEventArgs : EventArgs
	{
		public VoipCallStatsReportedEventArgs()
		{
		}
	}
}
