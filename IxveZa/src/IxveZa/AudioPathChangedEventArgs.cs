using System;

namespace IxveZa
{
	public class AudioPathChangedEventArgs : EventArgs
	{
		public AudioPathChangedEventArgs (AudioPath audioPath)
		{
			AudioPath = audioPath;
		}

		public AudioPath AudioPath { get; private set; }
	}

	/// <summary>
	/// Carries no data; it only signals that the set of paths changed.
	/// </summary>
	public class AvailableAudioPathsChangedEventArgs : EventArgs
	{
	}
}
