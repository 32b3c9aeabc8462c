using System;

namespace IxveZa
{
	public class VoipCallReceivedEventArgs : EventArgs
	{
		public VoipCallReceivedEventArgs(IVoipCall call)
		{
			Call = call;
		}

		public IVoipCall Call { get; private set; }
	}
}
