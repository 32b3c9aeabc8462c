using System;

namespace IxveZa
{
	public class VoipNetworkQualityChangedEventArgs : EventArgs
	{
		public VoipNetworkQualityChangedEventArgs(int newNetworkQuality)
		{
			NewNetworkQuality = newNetworkQuality;
		}

		/// <summary>
		/// 0 is the best and 5 the worst.
		/// </summary>
		public int NewNetworkQuality { get; private set; }
	}
}
