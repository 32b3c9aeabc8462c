using System;

namespace IxveZa
{
	/// <summary>
	/// Thrown by Ring when the audio session cannot be started; the call has been ended.
	/// </summary>
	public class AudioBusyException : Exception
	{
		public AudioBusyException() : base("The audio is in use.")
		{
		}
	}
}
