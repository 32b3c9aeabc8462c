namespace IxveZa
{
	/// <summary>
	/// How this device answered a conference's ringing; sent by name as "response_type".
	/// </summary>
	public enum VoipConferenceRingingResponseType
	{
		Accept,
		Reject,
		/// <summary>Sent by the app while it is in another call.</summary>
		Busy,
		/// <summary>Answered by moving to another conference, named in the response data.</summary>
		Transfer
	}
}
