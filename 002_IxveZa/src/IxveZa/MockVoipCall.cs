using System;
using System.Threading.Tasks;

namespace IxveZa
{
	/// <summary>
	/// A demo call that needs no network: an outgoing one rings for a moment and then connects,
	/// an incoming one connects when accepted. It has no stats worth showing.
	/// </summary>
	public class MockVoipCall : IVoipCall
	{
		private const int RingDelay_ms = 2000;

		public MockVoipCall(ClEmployee peer, bool isIncoming)
		{
			CallerInfo = peer;
			PeerId = peer.Id;
			OfferId = Guid.NewGuid().ToString();
			CurrentState = isIncoming ? VoipCallState.Incoming : VoipCallState.Routing;
			StartTime = DateTime.MinValue;
			Stats = new VoipCallStats(OfferId);
		}

		public event EventHandler<VoipCallStateChangedEventArgs> StateChanged;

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
			if (CurrentState != VoipCallState.Routing)
			{
				return;
			}
			SetState(VoipCallState.Ringing);
			Task.Delay(RingDelay_ms).ContinueWith(t => Accept());
		}

		public void Accept()
		{
			if (CurrentState == VoipCallState.Incoming || CurrentState == VoipCallState.Ringing)
			{
				StartTime = DateTime.UtcNow;
				SetState(VoipCallState.Incall);
			}
		}

		public void Reject()
		{
			Hangup();
		}

		public void Hangup()
		{
			if (CurrentState.IsActive())
			{
				SetState(VoipCallState.EndedLocal);
			}
		}

		public void MuteSound(bool mute)
		{
			IsMuted = mute;
		}

		public void InsertDtmfTone(DtmfTone tone, int duration)
		{
		}

		private void SetState(VoipCallState state)
		{
			CurrentState = state;
			var handler = StateChanged;
			if (handler != null)
			{
				ClTask.Run(() => handler(this, new VoipCallStateChangedEventArgs(state)));
			}
		}
	}
}
