// Stand-in for the Android host: contexts, intents, receivers, content, resources and shared preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string AlarmService = "alarm", AudioService = "audio", ConnectivityService = "connectivity", PowerService = "power",
			TelephonyService = "phone", VibratorService = "vibrator", WifiService = "wifi", NotificationService = "notification",
			KeyguardService = "keyguard", LayoutInflaterService = "layout_inflater";

		static readonly Resources resources = new Resources ();
		static readonly PM.PackageManager packages = new PM.PackageManager ();
		static readonly List<BroadcastReceiver> receivers = new List<BroadcastReceiver> ();

		public Resources Resources => resources;
		public Context ApplicationContext => Host.App;
		public string PackageName => Host.Package;
		public PM.PackageManager PackageManager => packages;
		public ContentResolver ContentResolver { get; } = new ContentResolver ();
		public AssetManager Assets { get; } = new AssetManager ();
		public Java.IO.File FilesDir => new Java.IO.File (Directory.CreateDirectory (Path.Combine (Host.DataDir, "files")).FullName);

		public string GetString (int resId) => Resources.GetString (resId);
		/// <summary>The layout inflater is the context's own; the other managers are the host's.</summary>
		public Java.Lang.Object GetSystemService (string name) => name == LayoutInflaterService ? new Android.Views.LayoutInflater (this) : Host.Manager (name);
		public ISharedPreferences GetSharedPreferences (string name, FileCreationMode mode) => SharedPreferences.Get (name);

		public void StartActivity (Intent intent) => Host.Post (() => Host.Start (intent));
		public void StartActivity (Type type) => StartActivity (new Intent (this, type));
		public ComponentName StartService (Intent service)
		{
			Host.Post (() => Host.StartService (service));
			// Android returns the started service's ComponentName, or null when no such service
			// exists; this stub always returns null.
			return null;
		}

		/// <summary>Delivered on the main thread to the registered receivers whose filter takes the action and to the app's declared
		/// receivers whose IntentFilter matches; other broadcasts are noted.</summary>
		public void SendBroadcast (Intent intent) => Host.Post (() => Broadcast (intent, false));

		/// <summary>A declared receiver that asks a permission of its senders hears only the host (fromHost), as the push service.</summary>
		internal void Broadcast (Intent intent, bool fromHost)
		{
			List<BroadcastReceiver> to;
			lock (receivers)
				to = receivers.Where (r => r.filter?.action == intent.Action).ToList ();
			to.AddRange (Host.AppAssembly.GetTypes ().Where (t => typeof (BroadcastReceiver).IsAssignableFrom (t)
					&& t.GetCustomAttributes<Android.App.IntentFilterAttribute> ().Any (f => f.Matches (intent))
					&& (fromHost || t.GetCustomAttribute<Android.App.BroadcastReceiverAttribute> ()?.Permission == null))
				.Select (t => (BroadcastReceiver)Activator.CreateInstance (t)));
			if (to.Count == 0)
				Host.Notes.Add ($"broadcast: {intent.Action} {intent.Data}");
			to.ForEach (r => r.OnReceive (this, intent));
		}

		/// <summary>Called back by SendBroadcast with the filter's action.</summary>
		public Intent RegisterReceiver (BroadcastReceiver receiver, IntentFilter filter)
		{
			receiver.filter = filter;
			lock (receivers)
				receivers.Add (receiver);
			// Android returns the first sticky broadcast that matches the filter; this stub has no
			// sticky broadcasts and always returns null.
			return null;
		}

		public void UnregisterReceiver (BroadcastReceiver receiver)
		{
			lock (receivers)
				receivers.Remove (receiver);
		}
	}

	public class ContextWrapper : Context
	{
		/// <summary>The context itself: the stand-in has no separate base context.</summary>
		public Context BaseContext => this;
	}

	public class ComponentName : Java.Lang.Object { }

	[Flags] public enum ActivityFlags { NewTask = 268435456, ClearTop = 67108864 }

	public class ActivityNotFoundException : Exception { }

	public class Intent : Java.Lang.Object, IParcelable
	{
		public const string ActionMain = "android.intent.action.MAIN", ActionView = "android.intent.action.VIEW",
			ActionHeadsetPlug = "android.intent.action.HEADSET_PLUG", ActionSearch = "android.intent.action.SEARCH",
			ActionCall = "android.intent.action.CALL", ActionSend = "android.intent.action.SEND", ActionGetContent = "android.intent.action.GET_CONTENT",
			ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE", ExtraEmail = "android.intent.extra.EMAIL",
			CategoryDefault = "android.intent.category.DEFAULT", CategoryBrowsable = "android.intent.category.BROWSABLE",
			CategoryLauncher = "android.intent.category.LAUNCHER";

		internal Type Component;
		internal string MimeType;
		internal ActivityFlags Flags;
		readonly Dictionary<string, object> extras = new Dictionary<string, object> ();

		public Intent () { }
		public Intent (string action) { Action = action; }
		public Intent (string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		public Intent (Context packageContext, Type type) { Component = type; }

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }

		/// <summary>An outside chooser: it is recorded with its target's action.</summary>
		public static Intent CreateChooser (Intent target, string title) => target;

		public Intent SetAction (string action) { Action = action; return this; }
		/// <summary>
		/// The category is dropped, so categories play no part in how the stub routes the intent,
		/// unlike on Android.
		/// </summary>
		public Intent AddCategory (string category) => this;
		public Intent SetFlags (ActivityFlags flags) { Flags = flags; return this; }
		public Intent SetData (Android.Net.Uri data) { Data = data; return this; }
		public Intent SetDataAndType (Android.Net.Uri data, string type) { Data = data; MimeType = type; return this; }
		public Intent SetType (string type) { MimeType = type; return this; }
		public Intent SetClass (Context packageContext, Type type) { Component = type; return this; }
		/// <summary>
		/// The package is ignored; on Android it limits which components can receive the intent.
		/// </summary>
		public Intent SetPackage (string packageName) => this;

		public Intent PutExtra (string name, int value) => Put (name, value);
		public Intent PutExtra (string name, bool value) => Put (name, value);
		public Intent PutExtra (string name, string value) => Put (name, value);
		public Intent PutExtra (string name, string[] value) => Put (name, value);
		public Intent PutExtra (string name, IParcelable value) => Put (name, value);
		public int GetIntExtra (string name, int defaultValue) => extras.TryGetValue (name, out var v) && v is int i ? i : defaultValue;
		public string GetStringExtra (string name) => extras.TryGetValue (name, out var v) ? v as string : null;
		internal object Extra (string name) => extras.GetValueOrDefault (name);

		Intent Put (string name, object value)
		{
			extras [name] = value;
			return this;
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly string action;

		public IntentFilter (string action) { this.action = action; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		internal IntentFilter filter;

		public bool IsInitialStickyBroadcast => false;
		public void SetResult (Android.App.Result code, string data, Bundle extras) { }
		public abstract void OnReceive (Context context, Intent intent);
	}

	public class DialogClickEventArgs : EventArgs
	{
		internal DialogClickEventArgs (int which) { Which = which; }
		public int Which { get; }
	}

	/// <summary>The address book the device was given (names from the data table, e-mail addresses and phone numbers from theirs),
	/// and the pictures picked on the device (content://media/external/images/media/N, its file as "_data").</summary>
	public class ContentResolver : Java.Lang.Object
	{
		internal const string MediaUri = "content://media/external/images/media/", ContactsUri = "content://com.android.contacts/";

		internal ContentResolver () { }

		/// <summary>A file:, picked picture's or absolute path Uri opened from disk.</summary>
		public Stream OpenInputStream (Android.Net.Uri uri) => File.OpenRead (uri.uri?.IsFile == true ? uri.uri.LocalPath : MediaPath (uri) ?? uri.ToString ());

		/// <summary>The file of a picked picture's Uri, or null.</summary>
		static string MediaPath (Android.Net.Uri uri)
		{
			var s = uri.ToString ();
			return s.StartsWith (MediaUri) && int.TryParse (s.Substring (MediaUri.Length), out var n) && n > 0 && n <= Host.Media.Count ? Host.Media [n - 1] : null;
		}

		/// <summary>Null for a Uri no provider answers, as for a file: Uri.</summary>
		public ICursor Query (Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
		{
			if (MediaPath (uri) is string path)
				return new ListCursor { rows = new List<string[]> { new[] { path } } };
			if (!uri.ToString ().StartsWith (ContactsUri))
				return null;
			var rows = new List<string[]> ();
			for (int i = 0; i < Host.Contacts.Count; i++) {
				var c = (Host.Contacts [i] + "||").Split ('|');
				var name = c [0].Split (' ', 2);
				var id = (i + 1).ToString ();
				var row = uri.ToString ().EndsWith ("/emails") ? new[] { id, c [1] } : uri.ToString ().EndsWith ("/phones") ? new[] { id, c [2] }
					: new[] { id, name [0], name.Length > 1 ? name [1] : null, null };
				if (row [1] != "")
					rows.Add (row);
			}
			return new ListCursor { rows = rows };
		}

		sealed class ListCursor : Java.Lang.Object, ICursor
		{
			internal List<string[]> rows;
			int at;
			public bool IsAfterLast => at >= rows.Count;
			public bool MoveToFirst () => (at = 0) < rows.Count;
			public bool MoveToNext () => ++at < rows.Count;
			public string GetString (int columnIndex) => rows [at] [columnIndex];
			public void Close () { }
			public void Dispose () { }
		}
	}

	public static class ContentUris
	{
		public static Android.Net.Uri WithAppendedId (Android.Net.Uri contentUri, long id) => Android.Net.Uri.WithAppendedPath (contentUri, id.ToString ());
	}

	public enum FileCreationMode { Private = 0 }

	public interface ISharedPreferences
	{
		string GetString (string key, string defValue);
		ISharedPreferencesEditor Edit ();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor PutString (string key, string value);
		ISharedPreferencesEditor Remove (string key);
		void Apply ();
		bool Commit ();
	}

	/// <summary>Preferences kept as shared_prefs/NAME.xml in the device's data folder, as Android does.</summary>
	sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> all = new Dictionary<string, SharedPreferences> ();
		readonly string file;
		readonly Dictionary<string, string> map;

		SharedPreferences (string name)
		{
			file = Path.Combine (Host.DataDir, "shared_prefs", name + ".xml");
			// Only <string> entries are read, and Commit rewrites the whole file from them. Any
			// Android value of another type in an existing file is therefore lost.
			map = File.Exists (file) ? XElement.Load (file).Elements ("string").ToDictionary (e => (string)e.Attribute ("name"), e => e.Value) : new Dictionary<string, string> ();
		}

		internal static SharedPreferences Get (string name)
		{
			lock (all)
				return all.TryGetValue (name, out var p) ? p : all [name] = new SharedPreferences (name);
		}

		public string GetString (string key, string defValue)
		{
			lock (map)
				return map.TryGetValue (key, out var v) ? v : defValue;
		}

		public ISharedPreferencesEditor Edit () => new Editor (this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferences p;
			readonly Dictionary<string, string> changes = new Dictionary<string, string> ();

			public Editor (SharedPreferences p) { this.p = p; }

			public ISharedPreferencesEditor PutString (string key, string value) { changes [key] = value; return this; }
			public ISharedPreferencesEditor Remove (string key) { changes [key] = null; return this; }
			/// <summary>
			/// Android's Apply updates the map at once but writes the file in the background; this
			/// stub writes the file before returning.
			/// </summary>
			public void Apply () => Commit ();

			public bool Commit ()
			{
				lock (p.map) {
					foreach (var c in changes)
						if (c.Value == null)
							p.map.Remove (c.Key);
						else
							p.map [c.Key] = c.Value;
					Directory.CreateDirectory (Path.GetDirectoryName (p.file));
					new XElement ("map", p.map.Select (e => new XElement ("string", new XAttribute ("name", e.Key), e.Value))).Save (p.file);
				}
				return true;
			}
		}
	}
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal Resources () { }

		/// <summary>From Resources/values/*.xml.</summary>
		public string GetString (int id) => Host.Value ("string", id);

		/// <summary>A "#RRGGBB" or "#AARRGGBB" color of Resources/values/*.xml.</summary>
		public Android.Graphics.Color GetColor (int id)
		{
			var v = Host.Value ("color", id).TrimStart ('#');
			return new Android.Graphics.Color (unchecked((int)Convert.ToUInt32 (v.Length == 6 ? "ff" + v : v, 16)));
		}

		/// <summary>
		/// Any id gives an empty drawable, where Android throws Resources.NotFoundException for an
		/// unknown id.
		/// </summary>
		public Android.Graphics.Drawables.Drawable GetDrawable (int id) => new Android.Graphics.Drawables.Drawable ();

		/// <summary>The ids of a view's inner children, such as SearchView's "android:id/search_plate"; 0 when unknown.</summary>
		public int GetIdentifier (string name, string defType, string defPackage) => name == null ? 0 : Host.AndroidId (name.Substring (name.LastIndexOf ('/') + 1));

		/// <summary>Raw resources have no content here: an empty descriptor.</summary>
		public AssetFileDescriptor OpenRawResourceFd (int id) => new AssetFileDescriptor ();
	}

	public class AssetManager : Java.Lang.Object
	{
		internal AssetManager () { }
	}

	public class AssetFileDescriptor : Java.Lang.Object
	{
		internal AssetFileDescriptor () { }
		public Java.IO.FileDescriptor FileDescriptor { get; } = new Java.IO.FileDescriptor ();
		public long StartOffset => 0;
		public long Length => 0;
		public void Close () { }
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		/// <summary>Android's default file: PACKAGE_preferences.</summary>
		public static Android.Content.ISharedPreferences GetDefaultSharedPreferences (Android.Content.Context context) => Android.Content.SharedPreferences.Get (Host.Package + "_preferences");
	}
}
