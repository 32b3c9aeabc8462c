using System;

namespace IxveZa 
{
    public enum AudioStartMode
    {
        Incoming,
        Outgoing
    }

    public enum AudioEndMode
    {
        Silent,
        Normal,
        Abnormal
    }

    public enum AudioPath
    {
        Receiver,
        Speaker,
        Bluetooth
    }

    public interface IAudioStuff
    {
        AudioPath Path { get;set; }
        /// <summary>
        /// StartSession comes first, EnterCall once the call connects, and EndSession last; the end
        /// mode tells how the session closed.
        /// </summary>
        void StartSession(AudioStartMode mode);
        void EnterCall();
        void EndSession(AudioEndMode mode);
        event EventHandler<AudioInterruptedEventArgs> AudioInterrupted;
        event EventHandler<AudioPathChangedEventArgs> AudioPathChanged;
        event EventHandler<AvailableAudioPathsChangedEventArgs> AvailableAudioPathsChanged;
    }
}
