// Stand-in for the Android host: bundles, power, storage, network, telephony, audio, contacts and accounts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.OS
{
	public interface IParcelable { }
	public interface IBinder { }

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object> ();

		public void PutString (string key, string value) => map [key] = value;
		public string GetString (string key) => map.TryGetValue (key, out var v) ? v as string : null;
		public void PutParcelableArray (string key, IParcelable[] value) => map [key] = value;
		public IParcelable[] GetParcelableArray (string key) => map.TryGetValue (key, out var v) ? v as IParcelable[] : null;
	}

	public class Handler : Java.Lang.Object { }

	/// <summary>The stand-in device's make and Android release.</summary>
	public static class Build
	{
		public static string Manufacturer => "Stand-in";
		public static string Model => "Phone";

		public static class VERSION
		{
			public static string Release => "4.4.2";
		}
	}

	[Flags] public enum WakeLockFlags { Partial = 1, Full = 26, AcquireCausesWakeup = 268435456 }

	public class PowerManager : Java.Lang.Object
	{
		internal PowerManager () { }

		public static PowerManager FromContext (Context context) => (PowerManager)context.GetSystemService (Context.PowerService);
		/// <summary>
		/// The level, flags and tag are ignored, and the lock changes no power state.
		/// </summary>
		public WakeLock NewWakeLock (WakeLockFlags levelAndFlags, string tag) => new WakeLock ();

		/// <summary>Reference counted, as Android's are by default.</summary>
		public class WakeLock : Java.Lang.Object
		{
			int count;

			internal WakeLock () { }
			public bool IsHeld => count > 0;
			public void Acquire () => count++;
			public void Release () => count = count > 0 ? count - 1 : throw new InvalidOperationException ("WakeLock under-locked");
		}
	}

	/// <summary>The shared storage is "sdcard" in the device's data folder.</summary>
	public static class Environment
	{
		public static string DirectoryPictures => "Pictures";
		public static Java.IO.File GetExternalStoragePublicDirectory (string type) => new Java.IO.File (System.IO.Path.Combine (Host.DataDir, "sdcard", type));
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime () => System.Environment.TickCount64;
	}

	public class Vibrator : Java.Lang.Object
	{
		internal Vibrator () { }
		public void Vibrate (long[] pattern, int repeat) { }
		public void Cancel () { }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object, IParcelable
	{
		readonly string text;
		internal readonly System.Uri uri;

		Uri (string text)
		{
			this.text = text;
			System.Uri.TryCreate (text, UriKind.Absolute, out uri);
		}

		public static Uri Parse (string uriString) => new Uri (uriString);
		public static Uri FromFile (Java.IO.File file) => new Uri (new System.Uri (file.AbsolutePath).AbsoluteUri);
		public static Uri WithAppendedPath (Uri baseUri, string pathSegment) => new Uri (baseUri.text.TrimEnd ('/') + "/" + System.Uri.EscapeDataString (pathSegment));
		public string GetQueryParameter (string key) => uri == null ? null : HttpUtility.ParseQueryString (uri.Query) [key];
		public override string ToString () => text;
	}

	public enum ConnectivityType { Mobile = 0, Wifi = 1, MobileMms = 2, MobileSupl = 3, MobileDun = 4, MobileHipri = 5, Wimax = 6 }

	/// <summary>The device is always on Wi-Fi.</summary>
	public class ConnectivityManager : Java.Lang.Object
	{
		static readonly NetworkInfo wifi = new NetworkInfo ();

		internal ConnectivityManager () { }
		public NetworkInfo ActiveNetworkInfo => wifi;
		public NetworkInfo[] GetAllNetworkInfo () => new[] { wifi };
	}

	public class NetworkInfo : Java.Lang.Object
	{
		internal NetworkInfo () { }
		public ConnectivityType Type => ConnectivityType.Wifi;
		public bool IsAvailable => true;
		public bool IsConnected => true;
	}
}

namespace Android.Net.Wifi
{
	public class WifiManager : Java.Lang.Object
	{
		internal WifiManager () { }
		public WifiInfo ConnectionInfo { get; } = new WifiInfo ();
	}

	public class WifiInfo : Java.Lang.Object
	{
		internal WifiInfo () { }
		public string SSID => "\"AndroidWifi\"";
	}
}

namespace Android.Telephony
{
	public enum CallState { Idle = 0, Ringing = 1, Offhook = 2 }
	[Flags] public enum PhoneStateListenerFlags { CallState = 32 }

	/// <summary>No phone calls happen on this device: always idle.</summary>
	public class TelephonyManager : Java.Lang.Object
	{
		internal TelephonyManager () { }
		public CallState CallState => CallState.Idle;
		public string NetworkOperatorName => "Android";
		/// <summary>
		/// Android calls the listener back with the current state when it registers and again on
		/// each change. This stub never calls it.
		/// </summary>
		public void Listen (PhoneStateListener listener, PhoneStateListenerFlags events) { }
	}

	public class PhoneStateListener : Java.Lang.Object
	{
		public virtual void OnCallStateChanged (CallState state, string incomingNumber) { }
	}
}

namespace Android.Media
{
	public enum Stream { VoiceCall = 0, Ring = 2 }
	public enum Mode { Normal = 0, InCommunication = 3 }
	public enum AudioFocus { Gain = 1, GainTransient = 2 }
	public enum AudioFocusRequest { Failed = 0, Granted = 1 }
	public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }

	/// <summary>Keeps its settings; focus is always granted.</summary>
	public class AudioManager : Java.Lang.Object
	{
		internal AudioManager () { }

		public bool SpeakerphoneOn { get; set; }
		public Mode Mode { get; set; }
		public RingerMode RingerMode => RingerMode.Normal;
		public AudioFocusRequest RequestAudioFocus (IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint) => AudioFocusRequest.Granted;
		public AudioFocusRequest AbandonAudioFocus (IOnAudioFocusChangeListener l) => AudioFocusRequest.Granted;
		public void SetStreamSolo (Stream streamType, bool state) { }

		public interface IOnAudioFocusChangeListener { }
	}

	/// <summary>Plays nothing; keeps its playing state.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		public bool Looping { get; set; }
		public bool IsPlaying { get; private set; }
		public void SetAudioStreamType (Stream streamtype) { }
		public void SetDataSource (Java.IO.FileDescriptor fd, long offset, long length) { }
		public void Prepare () { }
		public void Start () => IsPlaying = true;
		public void Stop () => IsPlaying = false;
		public void Release () => IsPlaying = false;
	}
}

namespace Android.Database
{
	public interface ICursor : IDisposable
	{
		bool IsAfterLast { get; }
		bool MoveToFirst ();
		bool MoveToNext ();
		string GetString (int columnIndex);
		void Close ();
	}
}

namespace Android.Provider
{
	using Uri = Android.Net.Uri;

	public static class MediaStore
	{
		public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE", ExtraOutput = "output";
	}

	public class ContactsContract
	{
		public class Data
		{
			public static Uri ContentUri { get; } = Uri.Parse ("content://com.android.contacts/data");
			public static class InterfaceConsts { public const string Mimetype = "mimetype", ContactId = "contact_id", PhotoId = "photo_id"; }
		}

		public class Contacts
		{
			public static Uri ContentUri { get; } = Uri.Parse ("content://com.android.contacts/contacts");
			public static class Photo { public const string ContentDirectory = "photo"; }
		}

		public class CommonDataKinds
		{
			public class StructuredName { public const string ContentItemType = "vnd.android.cursor.item/name", GivenName = "data2", FamilyName = "data3"; }

			public class Email
			{
				public const string Address = "data1";
				public static Uri ContentUri { get; } = Uri.Parse ("content://com.android.contacts/data/emails");
				public static class InterfaceConsts { public const string ContactId = "contact_id"; }
			}

			public class Phone
			{
				public const string Number = "data1";
				public static Uri ContentUri { get; } = Uri.Parse ("content://com.android.contacts/data/phones");
				public static class InterfaceConsts { public const string ContactId = "contact_id"; }
			}
		}
	}
}

namespace Android.Accounts
{
	public class Account : Java.Lang.Object, IParcelable
	{
		internal Account (string name) { Name = name; }
		public string Name { get; }
	}

	public interface IAccountManagerCallback
	{
		void Run (IAccountManagerFuture future);
	}

	public interface IAccountManagerFuture
	{
		Java.Lang.Object Result { get; }
	}

	/// <summary>The Google accounts are those given to the device (--account); a token is "device-token:" + the account's e-mail.</summary>
	public class AccountManager : Java.Lang.Object
	{
		public const string KeyAuthtoken = "authtoken";

		AccountManager () { }

		public static AccountManager Get (Context context) => new AccountManager ();

		public Account[] GetAccountsByType (string type) => type == "com.google" ? Host.Accounts.Select (n => new Account (n)).ToArray () : new Account[0];

		/// <summary>The callback runs on the main thread.</summary>
		public IAccountManagerFuture GetAuthToken (Account account, string authTokenType, Bundle options, Activity activity, IAccountManagerCallback callback, Handler handler)
		{
			var b = new Bundle ();
			b.PutString (KeyAuthtoken, "device-token:" + account.Name);
			b.PutString ("authAccount", account.Name);
			var f = new Future { Result = b };
			// The handler is ignored; Android runs the callback on the given handler's thread and
			// uses the main thread only when it is null.
			if (callback != null)
				Host.Post (() => callback.Run (f));
			return f;
		}

		sealed class Future : Java.Lang.Object, IAccountManagerFuture
		{
			public Java.Lang.Object Result { get; set; }
		}
	}
}
