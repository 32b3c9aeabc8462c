/*
 * Exposes whether telephony is idle or in a call, and raises an event when that changes.
 */
using System;

namespace IxveZa
{
	public interface ITelephonyStuff
	{
		TelephonyState CurrentState { get; }
		event EventHandler<TelephonyStateChangeEventArgs> StateChange;
	} //interface ITelephonyStuff
}
