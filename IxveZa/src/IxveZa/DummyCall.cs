using System;
using Voip.Core;

namespace IxveZa
{
	/// <summary>
	/// Stands in history for an offer that arrived while another call was active. It keeps the
	/// offer id and its final state, so repeats of the offer find it and are dropped. It has no
	/// connection: its state never changes and the call methods do nothing.
	/// </summary>
	public class DummyCall : IVoipCall
	{
		private readonly SignalId mPeerId;

		private DummyCall(SignalChannel signalChannel, SignalMessage msg, VoipCallState state)
		{
			mPeerId = signalChannel.PeerId;
			OfferId = msg.OfferId;
			CurrentState = state;
			StartTime = DateTime.MinValue;
			Stats = new VoipCallStats(msg.OfferId);
			if (msg.PeerInfo != null)
			{
				CallerInfo = new ClEmployee
				{
					Id = PeerId,
					FirstName = msg.PeerInfo.FirstName,
					LastName = msg.PeerInfo.LastName,
					EmailAddress = msg.PeerInfo.EmailAddress,
				};
			}
		}

		public static DummyCall Create(SignalChannel signalChannel, SignalMessage msg, VoipCallState state)
		{
			return new DummyCall(signalChannel, msg, state);
		}

		public event EventHandler<VoipCallStateChangedEventArgs> StateChanged
		{
			add { }
			remove { }
		}

		public int PeerId { get { return int.Parse(mPeerId.Number); } }
		public bool IsGroupCall { get { return mPeerId.IsGroup; } }
		public string OfferId { get; private set; }
		public ClEmployee CallerInfo { get; private set; }
		public DateTime StartTime { get; private set; }
		public bool IsMuted { get { return false; } }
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
