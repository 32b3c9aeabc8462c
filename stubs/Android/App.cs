// Stand-in for the Android host: activities, the application, services, dialogs and alarms.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Activity : ContextWrapper
	{
		internal bool started, resumed, finishing, destroyed;
		internal readonly FrameLayout decor;
		LayoutInflater inflater;

		public Activity () { decor = new FrameLayout (this, null); }

		/// <summary>Set by the host before OnCreate; never null.</summary>
		public Intent Intent { get; set; }
		public Window Window { get; } = new Window ();
		public LayoutInflater LayoutInflater => inflater ??= new LayoutInflater (this);

		public void SetContentView (int layoutResID)
		{
			decor.RemoveAll ();
			LayoutInflater.Inflate (layoutResID, decor, true);
		}

		public bool RequestWindowFeature (WindowFeatures featureId) => true;
		public View FindViewById (int id) => decor.FindViewById (id);
		public T FindViewById<T> (int id) where T : View => decor.FindViewById<T> (id);

		public void RunOnUiThread (Action action)
		{
			if (Host.Main.IsCurrent)
				action ();
			else
				Host.Post (action);
		}

		public virtual void Finish ()
		{
			finishing = true;
			Host.Post (() => Host.Remove (this));
		}

		internal void HostStart () { OnStart (); started = true; }
		internal void HostStop () { OnStop (); started = false; }

		protected internal virtual void OnCreate (Bundle savedInstanceState) { }
		protected internal virtual void OnStart () { }
		protected internal virtual void OnResume () { }
		protected internal virtual void OnPostResume () { }
		protected internal virtual void OnPause () { }
		protected internal virtual void OnStop () { }
		protected internal virtual void OnDestroy () { }
		protected internal virtual void OnNewIntent (Intent intent) { }
		public virtual void OnBackPressed () => Finish ();
		public virtual void OnWindowFocusChanged (bool hasFocus) { }
	}

	public class Application : ContextWrapper
	{
		protected Application (IntPtr javaReference, JniHandleOwnership transfer) { }
		public static Context Context => Host.App;
		public virtual void OnCreate () { }
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
	[Flags] public enum StartCommandFlags { Redelivery = 1 }

	/// <summary>Started in-process by StartService: OnCreate once, then OnStartCommand for each start, on the main thread.</summary>
	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate () { }
		public virtual StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind (Intent intent);
	}

	/// <summary>Handles each start's intent on a worker thread, one at a time.</summary>
	public abstract class IntentService : Service
	{
		Task last = Task.CompletedTask;

		public override StartCommandResult OnStartCommand (Intent intent, StartCommandFlags flags, int startId)
		{
			last = last.ContinueWith (_ => OnHandleIntent (intent), TaskScheduler.Default);
			return StartCommandResult.NotSticky;
		}

		protected abstract void OnHandleIntent (Intent intent);
	}

	/// <summary>A dialog the host records while shown, so the device can show and press it.</summary>
	public class AlertDialog : Java.Lang.Object
	{
		internal readonly Context owner;
		internal string title, message;
		internal bool cancelable = true;
		internal readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)> ();
		internal string[] items;
		internal EventHandler<DialogClickEventArgs> itemClick;

		internal AlertDialog (Context context) { owner = context; }

		/// <summary>The positive button (which = -1).</summary>
		public void SetButton (string text, EventHandler<DialogClickEventArgs> handler) => buttons [-1] = (text, handler);
		public void SetMessage (string message) => this.message = message;

		public void Show ()
		{
			Host.Dialogs.Remove (this);
			Host.Dialogs.Add (this);
		}

		public void Dismiss () => Host.Dialogs.Remove (this);

		/// <summary>A button (-1 positive, -2 negative, -3 neutral) or an item (its index): runs the handler and closes the dialog.</summary>
		internal void Press (int which)
		{
			var h = which < 0 ? buttons [which].handler : itemClick;
			h?.Invoke (this, new DialogClickEventArgs (which));
			Dismiss ();
		}

		public class Builder
		{
			readonly AlertDialog d;

			public Builder (Context context) { d = new AlertDialog (context); }

			public Builder SetTitle (int titleId) { d.title = d.owner.Resources.GetString (titleId); return this; }
			public Builder SetMessage (int messageId) { d.message = d.owner.Resources.GetString (messageId); return this; }
			public AlertDialog Create () => d;
		}
	}

	public class ProgressDialog : AlertDialog
	{
		ProgressDialog (Context context) : base (context) { }

		public static ProgressDialog Show (Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			var d = new ProgressDialog (context) { title = title, message = message, cancelable = cancelable };
			d.Show ();
			return d;
		}
	}

	[Flags] public enum PendingIntentFlags { UpdateCurrent = 134217728 }

	public class PendingIntent : Java.Lang.Object
	{
		internal Intent intent;

		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { intent = intent };
	}

	public enum AlarmType { ElapsedRealtimeWakeup = 2 }

	/// <summary>Alarms are accepted and never fire.</summary>
	public class AlarmManager : Java.Lang.Object
	{
		internal AlarmManager () { }
		public void Set (AlarmType type, long triggerAtMillis, PendingIntent operation) { }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public ScreenOrientation ScreenOrientation { get; set; }
		public LaunchMode LaunchMode { get; set; }
		public SoftInput WindowSoftInputMode { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Theme { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public string Permission { get; set; }
	}

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		readonly string[] actions;

		public IntentFilterAttribute (string[] actions) { this.actions = actions; }

		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
		public string DataHost { get; set; }
		public string DataPath { get; set; }

		/// <summary>Action, scheme, host (a leading "*" matches any prefix) and exact path.</summary>
		internal bool Matches (Intent i)
		{
			var u = i.Data?.uri;
			if (Array.IndexOf (actions, i.Action) < 0 || (DataScheme == null) != (u == null))
				return false;
			return u == null || (u.Scheme == DataScheme
				&& (DataHost == null || (DataHost.StartsWith ("*") ? u.Host.EndsWith (DataHost.Substring (1), StringComparison.OrdinalIgnoreCase) : string.Equals (u.Host, DataHost, StringComparison.OrdinalIgnoreCase)))
				&& (DataPath == null || u.AbsolutePath == DataPath));
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation { Portrait = 1 }
	public enum LaunchMode { SingleTask = 2 }
	[Flags] public enum PackageInfoFlags { Activities = 1 }

	/// <summary>Knows the app's own package, from its AndroidManifest.xml.</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal PackageManager () { }

		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags) =>
			packageName == Host.Package ? new PackageInfo { VersionName = Host.VersionName, VersionCode = Host.VersionCode } : throw new InvalidOperationException ("NameNotFoundException: " + packageName);
	}

	public class PackageInfo : Java.Lang.Object
	{
		internal PackageInfo () { }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}
}
