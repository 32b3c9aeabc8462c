namespace IxveZa
{
	public static class VoipCallStateExtensions
	{
		public static bool IsEnded(this VoipCallState state)
		{
			// Relies on every ended state being declared at or after EndedLocal in VoipCallState.
			return state >= VoipCallState.EndedLocal;
		}

		public static bool IsActive(this VoipCallState state)
		{
			return !state.IsEnded();
		}
	}
}
