using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxveZa
{
#if __IOS__
#elif __ANDROID__
    using Android.Content;
    using Android.Content.Res;
    using Android.Media;
    using Android.OS;

    public class AudioStuff : IAudioStuff
    {
        AudioMode mMode = AudioMode.NotPrepared;

        Context mContext;
        AudioManager mAudioMgr;
        BroadcastHandler mBroadcastHandler;
        FocusWrapper mFocusWrapper;

        RingbackPlayer mRingbackPlayer;
        RingtonePlayer mRingtonePlayer;
        NotificationPlayer mAbnormalPlayer;
        NotificationPlayer mNormalPlayer;


		EventHandler<AudioInterruptedEventArgs> mAudioInterruptedEvent = delegate { };
		public event EventHandler<AudioInterruptedEventArgs> AudioInterrupted
		{
			add {
				mAudioInterruptedEvent += WeakEventHandler<AudioInterruptedEventArgs>.Create (value, h => mAudioInterruptedEvent -= h);
			}
			remove {
				mAudioInterruptedEvent -= WeakEventHandler<AudioInterruptedEventArgs>.EventFindWeakHandler (mAudioInterruptedEvent, value);
			}
		}

		EventHandler<AudioPathChangedEventArgs> mAudioPathChangedEvent = delegate { };
		public event EventHandler<AudioPathChangedEventArgs> AudioPathChanged
		{
			add {
				mAudioPathChangedEvent += WeakEventHandler<AudioPathChangedEventArgs>.Create (value, h => mAudioPathChangedEvent -= h);
			}
			remove {
				mAudioPathChangedEvent -= WeakEventHandler<AudioPathChangedEventArgs>.EventFindWeakHandler (mAudioPathChangedEvent, value);
			}
		}

		EventHandler<AvailableAudioPathsChangedEventArgs> mAvailableAudioPathsChanged = delegate { };
		public event EventHandler<AvailableAudioPathsChangedEventArgs> AvailableAudioPathsChanged
		{
			add {
				mAvailableAudioPathsChanged += WeakEventHandler<AvailableAudioPathsChangedEventArgs>.Create (value, h => mAvailableAudioPathsChanged -= h);
			}
			remove {
				mAvailableAudioPathsChanged -= WeakEventHandler<AvailableAudioPathsChangedEventArgs>.EventFindWeakHandler (mAvailableAudioPathsChanged, value);
			}
		}

		public IList<AudioPath> AvailablePaths
		{
			get {
				var ret = new List<AudioPath> ();
				ret.Add (AudioPath.Receiver);
				ret.Add (AudioPath.Speaker);
				return ret;
			}
		}

		public AudioPath Path
		{
			get { return mAudioMgr.SpeakerphoneOn ? AudioPath.Speaker : AudioPath.Receiver; }
			set {
				switch (value) {
				case AudioPath.Receiver:
					mAudioMgr.SpeakerphoneOn = false;
					break;
				case AudioPath.Speaker:
					mAudioMgr.SpeakerphoneOn = true;
					break;
				default:
					break;
				}
			}
		}

        public void Init(Context context)
        {
            mContext = context;
            mAudioMgr = (AudioManager)context.GetSystemService(Context.AudioService);

            mBroadcastHandler = new BroadcastHandler(mAudioMgr);
            mBroadcastHandler.HeadsetChanged += (bool pluggedIn) =>
            {
                if (pluggedIn && mAudioMgr.SpeakerphoneOn)
                {
                    Path = AudioPath.Receiver;
                    mAudioPathChangedEvent(this, new AudioPathChangedEventArgs(Path));
                }
            };

            PowerManager pm = (PowerManager)mContext.GetSystemService(Context.PowerService);
            mFocusWrapper = new FocusWrapper(mAudioMgr, pm);
        }

        public void Prepare()
        {
            ClTaskFactory.Default.StartNew(() =>
            {
                mMode = AudioMode.Prepared;
            }, CancellationToken.None, TaskCreationOptions.None, AppServices.MainThreadScheduler);
        }

        public void StartSession(AudioStartMode startMode)
        {
            ClTaskFactory.Default.StartNew(() =>
            {
                if (mMode != AudioMode.Prepared)
                    return;

                if (startMode == AudioStartMode.Incoming)
                {
                    mFocusWrapper.RequestFocus(Stream.Ring);
                    if (mRingtonePlayer == null)
                        mRingtonePlayer = new RingtonePlayer(mContext, mAudioMgr);

                    mRingtonePlayer.Play();
                    mMode = AudioMode.Ringtone;
                }
                else if (startMode == AudioStartMode.Outgoing)
                {
                    mFocusWrapper.RequestFocus(Stream.VoiceCall);
                    mAudioMgr.SpeakerphoneOn = false;

                    if (mRingbackPlayer == null)
                        mRingbackPlayer = new RingbackPlayer(mContext);

                    mRingbackPlayer.Play();
                    mMode = AudioMode.Ringback;
                }
            }, CancellationToken.None, TaskCreationOptions.None, AppServices.MainThreadScheduler);
        }

        public void EnterCall()
        {
            ClTaskFactory.Default.StartNew(() =>
            {
                if (mMode != AudioMode.Ringback && mMode != AudioMode.Ringtone)
                    return;

                CleanupCurrentMode();
                mFocusWrapper.RequestFocus(Stream.VoiceCall);
                mMode = AudioMode.InCall;
            }, CancellationToken.None, TaskCreationOptions.None, AppServices.MainThreadScheduler);
        }

        public void EndSession(AudioEndMode endMode)
        {
            ClTaskFactory.Default.StartNew(() =>
            {
                if (mMode == AudioMode.NotPrepared)
                    return;

                CleanupCurrentMode();
                if (endMode == AudioEndMode.Abnormal)
                {
                    if (mAbnormalPlayer == null)
                        mAbnormalPlayer = new NotificationPlayer(mContext, Resource.Raw.dropped, mFocusWrapper.CurrentStream ?? Stream.VoiceCall);

                    mAbnormalPlayer.Play();
                }
                else if (endMode == AudioEndMode.Normal)
                {
                    if (mNormalPlayer == null)
                        mNormalPlayer = new NotificationPlayer(mContext, Resource.Raw.disconnected, mFocusWrapper.CurrentStream ?? Stream.VoiceCall);

                    mNormalPlayer.Play();
                }

                CleanupSession();
            }, CancellationToken.None, TaskCreationOptions.None, AppServices.MainThreadScheduler);
        }

        private void CleanupCurrentMode()
        {
            switch (mMode)
            {
                case AudioMode.Ringback:
                    mRingbackPlayer.Stop();
                    break;
                case AudioMode.Ringtone:
                    mRingtonePlayer.Stop();
                    break;
                case AudioMode.InCall:
                    break;
            }
        }

        private void CleanupSession()
        {
            mFocusWrapper.AbandonFocus();
            mMode = AudioMode.NotPrepared;
        }

        public void Pause()
        {
            // App went to the background for whatever reason (phone call, multi-tasking, home button, etc)
            mContext.UnregisterReceiver(mBroadcastHandler);
        }

        public void Resume()
        {
            // App returned to the foreground (multi-tasking, home button)
            mContext.RegisterReceiver(mBroadcastHandler, new IntentFilter(Intent.ActionHeadsetPlug));
        }

        enum AudioMode
        {
            NotPrepared,
            Prepared,
            Ringback,
            Ringtone,
            InCall
        }

        class FocusWrapper
        {
            const int PROXIMITY_SCREEN_OFF_WAKE_LOCK = 0x20;

            readonly AudioManager mAudioMgr;
            readonly PowerManager.WakeLock mPartialWakeLock;
            readonly PowerManager.WakeLock mProximityWakeLock;

            internal FocusWrapper (AudioManager audioMgr, PowerManager powerMgr)
            {
                mAudioMgr = audioMgr;

                mPartialWakeLock = powerMgr.NewWakeLock(WakeLockFlags.Partial, "audio");
                try {
                    mProximityWakeLock = powerMgr.NewWakeLock(((WakeLockFlags)PROXIMITY_SCREEN_OFF_WAKE_LOCK), "audio-prox");
                } catch (Exception) {
                    // Not supported on this phone
                }
            }

            public Stream? CurrentStream { get; private set; }

            public void RequestFocus(Stream stream)
            {
                if (CurrentStream.HasValue && CurrentStream == stream)
                    return;

                // The first time this is called...
                if (!CurrentStream.HasValue)
                {
                    mPartialWakeLock.Acquire();
                    if (mProximityWakeLock != null)
                        mProximityWakeLock.Acquire();
                }

                if (stream == Stream.VoiceCall)
                {
                    mAudioMgr.Mode = Mode.InCommunication;
                    mAudioMgr.RequestAudioFocus(null, Stream.VoiceCall, AudioFocus.Gain);
                    mAudioMgr.SetStreamSolo(stream, true);
                }
                else
                {
                    mAudioMgr.RequestAudioFocus(null, stream, AudioFocus.GainTransient);
                }

                this.CurrentStream = stream;
            }

            public void AbandonFocus()
            {
                // If we actually have focus, abandon it
                if (CurrentStream.HasValue)
                {
                    mPartialWakeLock.Release();
                    if (mProximityWakeLock != null)
                        mProximityWakeLock.Release();

                    mAudioMgr.Mode = Mode.Normal;
                    mAudioMgr.AbandonAudioFocus(null);

                    // Going normal from VoiceCall mode doesn't ungate the stream solo (ex:  we'd still be able to hear speakerphone audio in normal mode)
                    if (CurrentStream.Value == Stream.VoiceCall)
                        mAudioMgr.SetStreamSolo(Stream.VoiceCall, false);

                    CurrentStream = null;
                }
            }
        }

        class NotificationPlayer : IDisposable
        {
            MediaPlayer mPlayer;

            internal NotificationPlayer(Context context, int resId, Stream stream)
            {
                AssetFileDescriptor afd = context.Resources.OpenRawResourceFd (resId); 

                mPlayer = new MediaPlayer ();
                mPlayer.SetAudioStreamType(stream);
                mPlayer.SetDataSource(afd.FileDescriptor, afd.StartOffset, afd.Length);
                mPlayer.Prepare();
                afd.Close ();
            }

            public void Play()
            {
                mPlayer.Start ();
            }

            public void Dispose()
            {
                Dispose (true);
                GC.SuppressFinalize (this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing && mPlayer != null)
                {
                    mPlayer.Release ();
                    mPlayer = null;
                }
            }
        }

        class RingbackPlayer
        {
            readonly Context mContext;
            MediaPlayer mPlayer;

            internal RingbackPlayer (Context context)
            {
                mContext = context;
            }

            public bool IsPlaying
            {
                get { return mPlayer != null && mPlayer.IsPlaying; }
            }

            public void Play()
            {
                if (IsPlaying)
                    throw new InvalidOperationException("Ringer already playing. Must call Stop() first.");


                var afd = mContext.Resources.OpenRawResourceFd (Resource.Raw.US_ringback_tone);
                mPlayer = new MediaPlayer ();
                mPlayer.SetAudioStreamType (Stream.VoiceCall);
                mPlayer.SetDataSource (afd.FileDescriptor, afd.StartOffset, afd.Length);
                mPlayer.Prepare ();
                mPlayer.Looping = true;
                afd.Close ();

                mPlayer.Start ();
            }

            public void Stop()
            {
                mPlayer.Stop ();
                mPlayer.Release ();
                mPlayer = null;
            }
        }

        class RingtonePlayer
        {
            enum StatusType
            {
                Idle,
                PlayingRingtone,
                PlayingVibrate,
                PlayingSilent
            }

            readonly long[] VibratePattern = new long[] { 0, 500, 500 };

            readonly Context mContext;
            readonly AudioManager mAudioMgr;
            readonly Vibrator mVibrator;
            MediaPlayer mPlayer;
            StatusType mStatus;

            internal RingtonePlayer (Context context, AudioManager audioMgr)
            {
                mContext = context;
                mAudioMgr = audioMgr;
                mVibrator = (Vibrator)context.GetSystemService (Context.VibratorService);
            }

            public bool IsPlaying
            {
                get { return mStatus != StatusType.Idle; }
            }

            public void Play()
            {
                if (IsPlaying)
                    throw new InvalidOperationException("Ringer already playing. Must call Stop() first.");

                switch (mAudioMgr.RingerMode)
                {
                    case RingerMode.Normal:
                        mStatus = StatusType.PlayingRingtone;
                        mPlayer = CreatePlayer ();
                        mPlayer.Start ();
                        break;

                    case RingerMode.Silent:
                        mStatus = StatusType.PlayingSilent;
                        break;

                    case RingerMode.Vibrate:
                        mStatus = StatusType.PlayingVibrate;
                        mVibrator.Vibrate (VibratePattern, 1);
                        break;
                }
            }

            public void Stop()
            {
                switch (mStatus)
                {
                    case StatusType.PlayingRingtone:
                        mPlayer.Stop ();
                        mPlayer.Release ();
                        mPlayer = null;
                        break;

                    case StatusType.PlayingSilent:
                        break;

                    case StatusType.PlayingVibrate:
                        mVibrator.Cancel ();
                        break;
                }

                mStatus = StatusType.Idle;
            }

            private MediaPlayer CreatePlayer ()
            {
                var afd = mContext.Resources.OpenRawResourceFd (Resource.Raw.incoming);
                var player = new MediaPlayer ();
                player.SetAudioStreamType (Stream.Ring);
                player.SetDataSource (afd.FileDescriptor, afd.StartOffset, afd.Length);
                player.Prepare ();
                player.Looping = true;
                afd.Close ();

                return player;
            }
        }

        class BroadcastHandler : BroadcastReceiver
        {
            public delegate void HeadsetChangedHandler (bool pluggedIn);
            public event HeadsetChangedHandler HeadsetChanged = delegate { };

            public BroadcastHandler (AudioManager audioManager)
            {
            }

            public override void OnReceive (Context context, Intent intent)
            {
                if (IsInitialStickyBroadcast)
                    return;

                HeadsetChanged (intent.GetIntExtra ("state", -1) == 1);
            }
        }
    }
#endif
}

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
