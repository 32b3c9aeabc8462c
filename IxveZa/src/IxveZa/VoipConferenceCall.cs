using System;

namespace IxveZa
{
	/// <summary>
	/// Binds a group's conference to the call that carries its media. When joining a running
	/// conference it is known from the start; for a new one it is filled in once the bridge
	/// reports the conference.
	/// </summary>
	public class VoipConferenceCall
	{
		public VoipConferenceCall(int groupId, VoipConference conference, IVoipCall voipCall)
		{
			GroupId = groupId;
			Conference = conference;
			VoipCall = voipCall;
		}

		public int GroupId { get; private set; }
		public VoipConference Conference { get; internal set; }
		public IVoipCall VoipCall { get; private set; }

		public VoipCallState CurrentState { get { return VoipCall.CurrentState; } }
		public bool IsMuted { get { return VoipCall.IsMuted; } }

		/// <summary>
		/// True while the conference rings here and has not been answered.
		/// </summary>
		public bool IsRinging { get { return VoipCall.CurrentState == VoipCallState.Incoming; } }

		public void MuteSound(bool mute)
		{
			VoipCall.MuteSound(mute);
		}
	}
}
