// Stand-in for the Android host: activities (results, context menus), the application, services, dialogs, notifications and alarms.
using System;
using System.Collections.Generic;
using System.Linq;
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
		internal Activity resultTo;
		internal int requestCode;
		internal Result resultCode = Result.Canceled;
		internal Intent resultData;
		internal readonly Dictionary<View, object> menuOwners = new Dictionary<View, object> ();
		LayoutInflater inflater;

		public Activity ()
		{
			decor = new FrameLayout (this, null);
			Window = new Window (decor);
		}

		/// <summary>Set by the host before OnCreate; never null.</summary>
		public Intent Intent { get; set; }
		public Window Window { get; }
		public LayoutInflater LayoutInflater => inflater ??= new LayoutInflater (this);
		public MenuInflater MenuInflater => new MenuInflater (this);

		public void SetContentView (int layoutResID)
		{
			decor.RemoveAll ();
			LayoutInflater.Inflate (layoutResID, decor, true);
		}

		/// <summary>
		/// Always true, and nothing changes here. Android returns whether the feature is supported
		/// and throws once content is set.
		/// </summary>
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

		/// <summary>The started activity's SetResult comes back to OnActivityResult when it finishes.</summary>
		public void StartActivityForResult (Intent intent, int requestCode) => Host.Post (() => Host.Start (intent, this, requestCode));

		public void SetResult (Result resultCode, Intent data)
		{
			this.resultCode = resultCode;
			resultData = data;
		}

		/// <summary>The activity (or a fragment that calls it) gets OnCreateContextMenu when the view's menu opens.</summary>
		public void RegisterForContextMenu (View view) => menuOwners [view] = this;
		public void UnregisterForContextMenu (View view) => menuOwners.Remove (view);

		/// <summary>Inflated by its owner's OnCreateContextMenu and shown as a dialog of its visible items; a pick goes to OnContextItemSelected.</summary>
		public void OpenContextMenu (View view)
		{
			if (!menuOwners.TryGetValue (view, out var owner))
				return;
			var menu = new ContextMenu ();
			if (owner is Support.V4.App.Fragment f)
				f.OnCreateContextMenu (menu, view, null);
			else
				OnCreateContextMenu (menu, view, null);
			var shown = menu.items.Where (i => i.visible).ToList ();
			if (shown.Count == 0)
				return;
			var d = new AlertDialog (this) { title = menu.header, items = shown.Select (i => i.title).ToArray () };
			d.itemClick = (s, e) => ContextItemSelected (shown [e.Which]);
			d.dismissed = () => OnContextMenuClosed (menu);
			d.Show ();
		}

		internal virtual bool ContextItemSelected (IMenuItem item) => OnContextItemSelected (item);

		internal void HostStart () { OnStart (); started = true; }
		internal void HostStop () { if (!finishing) OnSaveInstanceState (new Bundle ()); OnStop (); started = false; }

		protected internal virtual void OnCreate (Bundle savedInstanceState) { }
		protected internal virtual void OnStart () { }
		protected internal virtual void OnResume () { }
		protected internal virtual void OnPostResume () { }
		protected internal virtual void OnPause () { }
		protected internal virtual void OnStop () { }
		/// <summary>Called when a screen that is not finishing stops, as on Android; the stand-in never kills the process, so the state is not handed back.</summary>
		protected internal virtual void OnSaveInstanceState (Bundle outState) { }
		protected internal virtual void OnDestroy () { }
		protected internal virtual void OnNewIntent (Intent intent) { }
		protected internal virtual void OnUserLeaveHint () { }
		protected internal virtual void OnActivityResult (int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed () => Finish ();
		public virtual void OnWindowFocusChanged (bool hasFocus) { }
		public virtual void OnCreateContextMenu (IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected (IMenuItem item) => false;
		public virtual void OnContextMenuClosed (IMenu menu) { }
	}

	public enum Result { Canceled = 0, Ok = -1 }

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

		public override IBinder OnBind (Intent intent) => null;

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
		internal View view;
		internal Action dismissed;

		internal AlertDialog (Context context) { owner = context; }

		/// <summary>The positive button (which = -1).</summary>
		public void SetButton (string text, EventHandler<DialogClickEventArgs> handler) => buttons [-1] = (text, handler);
		public void SetMessage (string message) => this.message = message;

		public void Show ()
		{
			Host.Dialogs.Remove (this);
			Host.Dialogs.Add (this);
			// As on a phone, the dialog's window takes the focus from its screen, and gives it back.
			if (owner is Activity a && a.resumed && Host.Dialogs.Count (d => d.owner == a) == 1)
				a.OnWindowFocusChanged (false);
		}

		public void Dismiss ()
		{
			if (!Host.Dialogs.Remove (this))
				return;
			dismissed?.Invoke ();
			if (owner is Activity a && a.resumed && !Host.Dialogs.Any (d => d.owner == a))
				a.OnWindowFocusChanged (true);
		}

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

			public Builder SetTitle (string title) { d.title = title; return this; }
			public Builder SetTitle (int titleId) { d.title = d.owner.Resources.GetString (titleId); return this; }
			public Builder SetMessage (int messageId) { d.message = d.owner.Resources.GetString (messageId); return this; }
			public Builder SetItems (string[] items, EventHandler<DialogClickEventArgs> handler) { d.items = items; d.itemClick = handler; return this; }
			public Builder SetView (View view) { d.view = view; return this; }
			public Builder SetPositiveButton (string text, EventHandler<DialogClickEventArgs> handler) { d.buttons [-1] = (text, handler); return this; }
			public Builder SetNegativeButton (string text, EventHandler<DialogClickEventArgs> handler) { d.buttons [-2] = (text, handler); return this; }
			public Builder SetNeutralButton (string text, EventHandler<DialogClickEventArgs> handler) { d.buttons [-3] = (text, handler); return this; }
			public AlertDialog Create () => d;

			public AlertDialog Show ()
			{
				d.Show ();
				return d;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		ProgressDialog (Context context) : base (context) { }

		public static ProgressDialog Show (Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			// The indeterminate flag is ignored. On Android it chooses between a spinner and a
			// progress bar.
			var d = new ProgressDialog (context) { title = title, message = message, cancelable = cancelable };
			d.Show ();
			return d;
		}
	}

	[Flags] public enum PendingIntentFlags { UpdateCurrent = 134217728 }

	public class PendingIntent : Java.Lang.Object, IParcelable
	{
		internal Intent intent;

		/// <summary>
		/// requestCode and flags are ignored and each call gives a new object. Android reuses a
		/// matching PendingIntent, and with UpdateCurrent it replaces that intent's extras.
		/// </summary>
		public static PendingIntent GetActivity (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { intent = intent };
		public static PendingIntent GetBroadcast (Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { intent = intent };
	}

	/// <summary>Built by NotificationCompat.Builder; opening it starts its content intent.</summary>
	public class Notification : Java.Lang.Object
	{
		internal string title, text;
		internal PendingIntent contentIntent;
		internal bool autoCancel, ongoing;
	}

	/// <summary>Shown notifications are kept by id and noted for the device's next screen.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		internal NotificationManager () { }

		public void Notify (int id, Notification notification) => Host.Post (() => {
			Host.Notifications [id] = notification;
			Host.Notes.Add ($"notification {id}: {notification.title}: {notification.text}");
		});

		public void Cancel (int id) => Host.Post (() => Host.Notifications.Remove (id));
	}

	/// <summary>The screen is never locked.</summary>
	public class KeyguardManager : Java.Lang.Object
	{
		internal KeyguardManager () { }
		public KeyguardLock NewKeyguardLock (string tag) => new KeyguardLock ();

		public class KeyguardLock : Java.Lang.Object
		{
			internal KeyguardLock () { }
			public void DisableKeyguard () { }
			public void ReenableKeyguard () { }
		}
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
		public string Label { get; set; }
		public bool AlwaysRetainTaskState { get; set; }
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

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute (string name) { }
		public string Resource { get; set; }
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
			// Categories are never checked here, though Android's intent matching requires them.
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
	[Flags] public enum PackageInfoFlags { Activities = 1, MatchDefaultOnly = 65536 }

	/// <summary>Knows the app's own package, from its AndroidManifest.xml.</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal PackageManager () { }

		public PackageInfo GetPackageInfo (string packageName, PackageInfoFlags flags) =>
			packageName == Host.Package ? new PackageInfo { VersionName = Host.VersionName, VersionCode = Host.VersionCode } : throw new InvalidOperationException ("NameNotFoundException: " + packageName);

		/// <summary>The phone has an app for every action (outside intents are recorded by the host).</summary>
		public IList<ResolveInfo> QueryIntentActivities (Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo () };
	}

	public class ResolveInfo : Java.Lang.Object
	{
		internal ResolveInfo () { }
	}

	public class PackageInfo : Java.Lang.Object
	{
		internal PackageInfo () { }
		public string VersionName { get; internal set; }
		public int VersionCode { get; internal set; }
	}
}
