/*
 * Carries the new telephony state to handlers of a state change event.
 */
using System;

namespace IxveZa
{
    public class TelephonyStateChangeEventArgs : EventArgs
    {
        public TelephonyStateChangeEventArgs(TelephonyState newState)
        {
            NewState = newState;
        }

        public TelephonyState NewState { get; private set; }
    }
}
