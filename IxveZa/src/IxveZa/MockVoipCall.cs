using System;

namespace IxveZa
{
	/// <summary>
	/// A call with no connection. The screens only test whether a call is one; nothing makes one.
	/// </summary>
	public class MockVoipCall : IVoipCall
	{
		public event EventHandler<VoipCallStateChangedEventArgs> StateChanged
		{
			add { }
			remove { }
		}

		public int PeerId { get; private set; }
		public bool IsGroupCall { get { return false; } }
		public string OfferId { get; private set; }
		public ClEmployee CallerInfo { get; private set; }
		public DateTime StartTime { get; private set; }
		public bool IsMuted { get; private set; }
		public VoipCallState CurrentState { get; private set; }
		public VoipCallStats Stats { get; private set; }

		public void Ring()
		{
		}

		public void Accept()
		{
		}

		public void Reject()
		{
		}

		public void Hangup()
		{
		}

		public void MuteSound(bool mute)
		{
		}

		public void InsertDtmfTone(DtmfTone tone, int duration)
		{
		}
	}
}
