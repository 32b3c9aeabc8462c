/*
 * Carries the reason for an audio interruption event, either interrupted or resumed, fixed at
 * construction.
 */
using System;

namespace IxveZa
{
    public class AudioInterruptedEventArgs : EventArgs
    {
        public enum EventReason
        {
            Interrupted,
            Resumed,
        }

        public AudioInterruptedEventArgs(EventReason reason)
        {
            Reason = reason;
        }

        public EventReason Reason { get; private set; }
    }
}
