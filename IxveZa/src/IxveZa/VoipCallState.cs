namespace IxveZa
{
	/// <summary>
	/// The state a call shows outside the engine. Every state from EndedLocal on is final; the
	/// name is also what tracking records.
	/// </summary>
	public enum VoipCallState
	{
		/// <summary>Outgoing, the offer is on its way.</summary>
		Routing,
		/// <summary>Outgoing, the peer has said it rings.</summary>
		Ringing,
		/// <summary>Incoming, not accepted yet.</summary>
		Incoming,
		/// <summary>Answered or accepted, media is being set up.</summary>
		Connecting,
		Incall,
		EndedLocal,
		EndedRemote,
		EndedRejected,
		EndedBusy,
		EndedDropped,
		EndedFailed
	}
}
