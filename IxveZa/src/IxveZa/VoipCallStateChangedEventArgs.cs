using System;

namespace IxveZa
{
	public class VoipCallStateChangedEventArgs : EventArgs
	{
		public VoipCallStateChangedEventArgs(VoipCallState newState)
		{
			NewState = newState;
		}

		public VoipCallState NewState { get; private set; }
	}
}
