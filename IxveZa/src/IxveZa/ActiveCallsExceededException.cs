using System;

namespace IxveZa
{
	/// <summary>
	/// Thrown when a call is started while another one is still active.
	/// </summary>
	public class ActiveCallsExceededException : Exception
	{
		public ActiveCallsExceededException() : base("Another call is active.")
		{
		}
	}
}
