// Stand-in for the Android host: the runtime (type and resource registration), the main thread and the host's state.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Android.App;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo ("Device")]

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0 }

	public static class ResourceIdManager
	{
		static bool done;

		/// <summary>Copies the app's resource ids into the libraries' Resource classes, once (the app's Resource.UpdateIdValues).</summary>
		public static void UpdateIdValues ()
		{
			if (done || Host.R == null)
				return;
			done = true;
			Host.R.GetMethod ("UpdateIdValues")?.Invoke (null, null);
		}
	}

	/// <summary>Java-to-managed type registrations, as generated into __TypeRegistrations.</summary>
	public static class TypeManager
	{
		static readonly Dictionary<string, Converter<string, Type>> packages = new Dictionary<string, Converter<string, Type>> ();

		public static void RegisterPackages (string[] packages, Converter<string, Type>[] lookups)
		{
			lock (TypeManager.packages)
				for (int i = 0; i < packages.Length; i++)
					TypeManager.packages [packages [i]] = lookups [i];
		}

		/// <summary>The managed name paired with javaType in "java:managed" entries, or null.</summary>
		public static string LookupTypeMapping (string[] mappings, string javaType)
		{
			foreach (var m in mappings) {
				int c = m.IndexOf (':');
				if (c == javaType.Length && m.StartsWith (javaType, StringComparison.Ordinal))
					return m.Substring (c + 1);
			}
			return null;
		}
	}

	/// <summary>The main (UI) thread: runs posted work one item at a time.</summary>
	sealed class Looper : SynchronizationContext
	{
		readonly BlockingCollection<Action> queue = new BlockingCollection<Action> ();
		readonly Thread thread;
		int pending;

		public Looper ()
		{
			thread = new Thread (() => {
				SetSynchronizationContext (this);
				foreach (var a in queue.GetConsumingEnumerable ()) {
					try {
						a ();
					} catch (Exception e) {
						Console.Error.WriteLine ("E/AndroidRuntime: FATAL EXCEPTION: main\n" + e);
						Host.Notes.Add ("crash: " + e.GetBaseException ().GetType ().Name + ": " + e.GetBaseException ().Message);
					}
					Interlocked.Decrement (ref pending);
				}
			}) { IsBackground = true, Name = "main" };
			thread.Start ();
		}

		public bool IsCurrent => Thread.CurrentThread == thread;
		public bool Busy => Volatile.Read (ref pending) > 0;

		public void Post (Action a)
		{
			Interlocked.Increment (ref pending);
			queue.Add (a);
		}

		/// <summary>Runs f on the main thread and waits for its result.</summary>
		public T Call<T> (Func<T> f)
		{
			if (IsCurrent)
				return f ();
			T r = default;
			Exception ex = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => { try { r = f (); } catch (Exception e) { ex = e; } finally { done.Set (); } });
				done.Wait ();
			}
			if (ex != null)
				throw new InvalidOperationException (ex.Message, ex);
			return r;
		}

		public override void Post (SendOrPostCallback d, object state) => Post (() => d (state));
		public override void Send (SendOrPostCallback d, object state) => Call (() => { d (state); return 0; });
		public override SynchronizationContext CreateCopy () => this;
	}

	/// <summary>What the host keeps: the app, its resources, the activity stack, open dialogs and what was shown since the last look.</summary>
	static class Host
	{
		internal const string AndroidNs = "{http://schemas.android.com/apk/res/android}";
		internal static readonly Looper Main = new Looper ();
		internal static string DataDir = "data", Package, VersionName, ResDir = Path.Combine (AppContext.BaseDirectory, "Resources");
		internal static int VersionCode;
		internal static Assembly AppAssembly;
		internal static Type R;
		internal static Application App;
		internal static readonly List<string> Accounts = new List<string> ();
		/// <summary>The address book: "First Last|email|phone" each.</summary>
		internal static readonly List<string> Contacts = new List<string> ();
		/// <summary>The pictures picked on the device: file N is content://media/external/images/media/N.</summary>
		internal static readonly List<string> Media = new List<string> ();
		/// <summary>The last outside request made for a result, until the device answers it.</summary>
		internal static (Content.Intent intent, Activity caller, int requestCode) Asked;
		/// <summary>The Home key was pressed: the launcher is in front and the app's activities are stopped.</summary>
		internal static bool AtHome;
		internal static readonly List<Activity> Stack = new List<Activity> ();
		internal static readonly List<AlertDialog> Dialogs = new List<AlertDialog> ();
		internal static readonly List<string> Notes = new List<string> ();
		internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service> ();
		internal static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification> ();
		static readonly Dictionary<string, Java.Lang.Object> managers = new Dictionary<string, Java.Lang.Object> ();
		static Dictionary<int, (string kind, string name)> names;
		static Dictionary<string, string> values;
		static int startId;

		internal static Activity Top => Stack.LastOrDefault ();
		internal static void Post (Action a) => Main.Post (a);

		internal static Java.Lang.Object Manager (string name)
		{
			lock (managers) {
				if (!managers.TryGetValue (name, out var m))
					managers [name] = m = name switch {
						Content.Context.AlarmService => new AlarmManager (),
						Content.Context.AudioService => new Media.AudioManager (),
						Content.Context.ConnectivityService => new Net.ConnectivityManager (),
						Content.Context.KeyguardService => new KeyguardManager (),
						Content.Context.NotificationService => new NotificationManager (),
						Content.Context.PowerService => new OS.PowerManager (),
						Content.Context.TelephonyService => new Telephony.TelephonyManager (),
						Content.Context.VibratorService => new OS.Vibrator (),
						Content.Context.WifiService => new Net.Wifi.WifiManager (),
						_ => null
					};
				return m;
			}
		}

		#region Resources
		/// <summary>Kind ("Layout", "Id", ...) and name of a resource id of the app's Resource class.</summary>
		internal static (string kind, string name) NameOf (int id)
		{
			if (names == null) {
				var n = new Dictionary<int, (string, string)> ();
				foreach (var k in R.GetNestedTypes ().Where (k => k.Name != "Styleable"))
					foreach (var f in k.GetFields ().Where (f => f.IsLiteral && f.FieldType == typeof (int)))
						n.TryAdd ((int)f.GetRawConstantValue (), (k.Name, f.Name));
				names = n;
			}
			if (names.TryGetValue (id, out var r))
				return r;
			var android = androidIds.FirstOrDefault (a => a.Value == id).Key;
			return android == null ? (null, null) : ("Id", android);
		}

		/// <summary>The platform's own ids (android.R.id) that layouts and views use.</summary>
		static readonly Dictionary<string, int> androidIds = new Dictionary<string, int> {
			["list"] = 0x0102000a, ["tabcontent"] = 0x01020011, ["tabs"] = 0x01020013,
			["search_plate"] = 0x01020390, ["search_src_text"] = 0x01020391, ["search_mag_icon"] = 0x01020392
		};

		internal static int AndroidId (string name) => androidIds.TryGetValue (name, out var id) ? id : 0;

		internal static int IdOf (string kind, string name) =>
			(int)(R.GetNestedType (kind)?.GetField (name)?.GetRawConstantValue () ?? throw new InvalidOperationException ($"Resource.{kind}.{name} is not declared"));

		/// <summary>A value of values/*.xml, e.g. Value("string", id).</summary>
		internal static string Value (string tag, int id) => Value (tag, NameOf (id).name ?? $"0x{id:x}");

		internal static string Value (string tag, string name)
		{
			values ??= Directory.GetFiles (Path.Combine (ResDir, "values"), "*.xml").SelectMany (f => XElement.Load (f).Elements ())
				.GroupBy (e => e.Name.LocalName + "/" + (string)e.Attribute ("name")).ToDictionary (g => g.Key, g => g.Last ().Value);
			return values.TryGetValue (tag + "/" + name, out var v) ? v : throw new KeyNotFoundException ($"no {tag} '{name}' in Resources/values");
		}

		/// <summary>An attribute's text: a "@string/NAME" reference or the literal.</summary>
		internal static string Text (string attr) => attr.StartsWith ("@string/") ? Value ("string", attr.Substring (8)) : attr;

		/// <summary>The XML file of a resource id, e.g. Resources/layout/login_master.xml; a drawable id used as a layout is looked up there too.</summary>
		internal static XElement Xml (int id)
		{
			var (kind, name) = NameOf (id);
			var k = (kind ?? "layout").ToLowerInvariant ();
			var file = Path.Combine (ResDir, k, (name ?? $"0x{id:x}") + ".xml");
			return XElement.Load (File.Exists (file) || k != "drawable" ? file : Path.Combine (ResDir, "layout", name + ".xml"));
		}

		internal static XElement Xml (string kind, string name) => XElement.Load (Path.Combine (ResDir, kind, name + ".xml"));
		#endregion

		#region Activities and services
		/// <summary>Starts the activity an intent names or whose IntentFilter matches; an outside intent is only noted.
		/// With a caller, the activity's result goes back to the caller's OnActivityResult when it finishes.</summary>
		internal static void Start (Content.Intent intent, Activity caller = null, int requestCode = -1)
		{
			var t = intent.Component ?? AppAssembly.GetTypes ().FirstOrDefault (t => typeof (Activity).IsAssignableFrom (t)
				&& t.GetCustomAttributes<IntentFilterAttribute> ().Any (f => f.Matches (intent)));
			if (t == null) {
				Notes.Add ($"outside: {intent.Action} {intent.Data}{(intent.MimeType == null ? "" : " " + intent.MimeType)}");
				if (caller != null && requestCode >= 0)
					Asked = (intent, caller, requestCode);
				return;
			}
			AtHome = false;
			var old = Stack.LastOrDefault (a => a.GetType () == t);
			if (old != null && t.GetCustomAttribute<ActivityAttribute> ()?.LaunchMode == Content.PM.LaunchMode.SingleTask) {
				while (Top != old)
					Remove (Top);
				if (old.resumed)
					Pause (old);
				if (!old.started)
					old.HostStart ();
				old.OnNewIntent (intent);
				Resume (old);
				return;
			}
			var below = Top;
			if (below?.resumed == true)
				Pause (below);
			var n = (Activity)Activator.CreateInstance (t);
			n.Intent = intent;
			if (caller != null && requestCode >= 0) {
				n.resultTo = caller;
				n.requestCode = requestCode;
			}
			Stack.Add (n);
			n.OnCreate (null);
			if (n.finishing) {
				Remove (n);
				return;
			}
			n.HostStart ();
			Resume (n);
			if (below?.started == true)
				below.HostStop ();
		}

		/// <summary>Takes a finishing activity off the stack; the one below comes back.</summary>
		internal static void Remove (Activity a)
		{
			if (a.destroyed)
				return;
			bool top = a == Top;
			if (a.resumed)
				Pause (a);
			Stack.Remove (a);
			if (a.resultTo != null && !a.resultTo.destroyed)
				a.resultTo.OnActivityResult (a.requestCode, a.resultCode, a.resultData);
			if (top && Top != null && !AtHome) {
				if (!Top.started)
					Top.HostStart ();
				Resume (Top);
			}
			if (a.started)
				a.HostStop ();
			a.OnDestroy ();
			a.destroyed = true;
			Dialogs.RemoveAll (d => d.owner == a);
		}

		/// <summary>The Home key: the top activity is paused and stopped, the app is in the background.</summary>
		internal static void Home ()
		{
			if (AtHome || Top == null)
				return;
			AtHome = true;
			Top.OnUserLeaveHint ();
			if (Top.resumed)
				Pause (Top);
			if (Top.started)
				Top.HostStop ();
		}

		/// <summary>The launcher icon: the app comes back as it was left, or its launcher activity starts.</summary>
		internal static void Launch (Type launcher)
		{
			if (Top == null)
				Start (new Content.Intent (Content.Intent.ActionMain) { Component = launcher });
			else if (AtHome) {
				AtHome = false;
				Top.HostStart ();
				Resume (Top);
			}
		}

		static void Resume (Activity a)
		{
			a.OnResume ();
			a.resumed = true;
			a.OnPostResume ();
			a.OnWindowFocusChanged (true);
		}

		static void Pause (Activity a)
		{
			a.OnPause ();
			a.resumed = false;
			a.OnWindowFocusChanged (false);
		}

		internal static void StartService (Content.Intent intent)
		{
			var t = intent.Component;
			if (intent.Action == "com.google.android.c2dm.intent.REGISTER") {
				Push.Register ();
				return;
			}
			if (t == null || !typeof (Service).IsAssignableFrom (t)) {
				Notes.Add ($"outside service: {intent.Action}");
				return;
			}
			if (!Services.TryGetValue (t, out var s)) {
				Services [t] = s = (Service)Activator.CreateInstance (t);
				s.OnCreate ();
			}
			s.OnStartCommand (intent, 0, ++startId);
		}
		#endregion
	}
}
