using System;

namespace IxveZa
{
	/// <summary>
	/// One voice call, one-to-one or into a group's conference, as the screens see it. The call
	/// moves through VoipCallState on its own; the methods only ask for the next step.
	/// </summary>
	public interface IVoipCall
	{
		/// <summary>
		/// Starts the audio session: ringback for an outgoing call, the ringtone for an incoming
		/// one, which also tells the caller it rings. Throws AudioBusyException if the audio is
		/// taken.
		/// </summary>
		void Ring();
		void Accept();
		void Reject();
		void Hangup();
		void MuteSound(bool mute);
		void InsertDtmfTone(DtmfTone tone, int duration);

		/// <summary>
		/// The employee id, or the group id when IsGroupCall.
		/// </summary>
		int PeerId { get; }
		bool IsGroupCall { get; }
		string OfferId { get; }
		ClEmployee CallerInfo { get; }
		/// <summary>
		/// When the call first reached Incall; DateTime.MinValue until then.
		/// </summary>
		DateTime StartTime { get; }
		bool IsMuted { get; }
		VoipCallState CurrentState { get; }
		VoipCallStats Stats { get; }

		event EventHandler<VoipCallStateChangedEventArgs> StateChanged;
	}
}
