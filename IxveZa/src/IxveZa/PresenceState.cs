using System;

namespace IxveZa
{
	/// <summary>
	/// Flags: one base state (Offline, Active, Background, InCall, Reserved) plus the short-lived
	/// Typing and Speaking. Available, Away and Busy are the UI names of Active, Background and
	/// InCall.
	/// </summary>
	[Flags]
	public enum PresenceState
	{
		None = 0,
		Offline = 1,
		Active = 2,
		Available = Active,
		Background = 4,
		Away = Background,
		InCall = 8,
		Busy = InCall,
		Reserved = 16,
		Typing = 32,
		Speaking = 64
	}
}
