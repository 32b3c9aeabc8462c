// Stand-in for the Android host: the Support library's fragments, pager and notification builder.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	/// <summary>Passes its own pause, stop, destroy and post-resume on to its fragments.</summary>
	public class FragmentActivity : Android.App.Activity
	{
		FragmentManager fragments;

		public FragmentManager SupportFragmentManager => fragments ??= new FragmentManager (this);

		protected internal override void OnPostResume ()
		{
			base.OnPostResume ();
			fragments?.Each (f => { if (!f.resumed) { f.OnResume (); f.resumed = true; } });
		}

		protected internal override void OnPause ()
		{
			base.OnPause ();
			fragments?.Each (f => { if (f.resumed) { f.OnPause (); f.resumed = false; } });
		}

		protected internal override void OnStop ()
		{
			base.OnStop ();
			fragments?.Each (f => f.OnStop ());
		}

		protected internal override void OnDestroy ()
		{
			base.OnDestroy ();
			fragments?.Each (f => f.OnDestroy ());
		}

		/// <summary>When the activity does not take the pick, its fragments are asked in turn.</summary>
		internal override bool ContextItemSelected (IMenuItem item)
		{
			if (base.ContextItemSelected (item))
				return true;
			bool taken = false;
			fragments?.Each (f => taken = taken || f.OnContextItemSelected (item));
			return taken;
		}
	}

	public class Fragment : Java.Lang.Object
	{
		internal View view;
		internal int container;
		internal bool resumed;

		/// <summary>Set while the fragment is added, null after it is removed.</summary>
		public FragmentActivity Activity { get; internal set; }
		public Bundle Arguments { get; set; }
		public Resources Resources => Activity.Resources;

		public void StartActivity (Android.Content.Intent intent) => Activity.StartActivity (intent);
		public void RegisterForContextMenu (View view) => Activity.menuOwners [view] = this;
		public void UnregisterForContextMenu (View view) => Activity.menuOwners.Remove (view);

		public virtual void OnCreate (Bundle savedInstanceState) { }
		public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnResume () { }
		public virtual void OnPause () { }
		public virtual void OnStop () { }
		public virtual void OnDestroy () { }
		public virtual void OnCreateContextMenu (IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo) { }
		public virtual bool OnContextItemSelected (IMenuItem item) => false;

		/// <summary>After its view is made and placed.</summary>
		internal virtual void ViewCreated () { }
	}

	/// <summary>Its view's @android:id/list shows ListAdapter; a row tap goes to OnListItemClick.</summary>
	public class ListFragment : Fragment
	{
		IListAdapter adapter;
		ListView list;

		public IListAdapter ListAdapter
		{
			get => adapter;
			set {
				adapter = value;
				if (list != null)
					list.Adapter = value;
			}
		}

		public virtual void OnListItemClick (ListView l, View v, int position, long id) { }

		internal override void ViewCreated ()
		{
			list = view?.FindViewById<ListView> (Host.AndroidId ("list"));
			if (list == null)
				return;
			// The id passed here is the position. Android passes the adapter's item id for that
			// row.
			list.ItemClick += (s, e) => OnListItemClick (list, list.GetChildAt (e.Position), e.Position, e.Position);
			list.Adapter = adapter;
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		readonly FragmentActivity activity;
		readonly List<Fragment> added = new List<Fragment> ();

		internal FragmentManager (FragmentActivity activity) { this.activity = activity; }

		public FragmentTransaction BeginTransaction () => new FragmentTransaction (this);

		internal void Each (Action<Fragment> a) => added.ToList ().ForEach (a);

		internal void Replace (int container, Fragment f)
		{
			foreach (var old in added.Where (o => o.container == container).ToList ())
				Remove (old);
			Add (container, f);
		}

		/// <summary>OnCreate, OnCreateView with the activity's inflater, the view goes into the container, OnResume if the activity is resumed.</summary>
		internal void Add (int container, Fragment f)
		{
			var box = activity.FindViewById (container) as ViewGroup ?? throw new InvalidOperationException ($"No view found for id 0x{container:x} ({Host.NameOf (container).name}) for fragment {f.GetType ().Name}");
			Add (box, container, f);
		}

		internal void Add (ViewGroup box, int container, Fragment f)
		{
			f.container = container;
			f.Activity = activity;
			added.Add (f);
			f.OnCreate (null);
			f.view = f.OnCreateView (activity.LayoutInflater, box, null);
			if (f.view != null)
				box.AddView (f.view);
			f.ViewCreated ();
			if (activity.resumed) {
				f.OnResume ();
				f.resumed = true;
			}
		}

		void Remove (Fragment f)
		{
			if (f.resumed) {
				f.OnPause ();
				f.resumed = false;
			}
			if (activity.started)
				f.OnStop ();
			f.OnDestroy ();
			f.view?.parent?.children.Remove (f.view);
			if (f.view != null)
				f.view.parent = null;
			added.Remove (f);
			f.Activity = null;
		}
	}

	/// <summary>Its operations run at the next main-thread turn after Commit, as on Android.</summary>
	public class FragmentTransaction : Java.Lang.Object
	{
		readonly FragmentManager manager;
		readonly List<Action> ops = new List<Action> ();

		internal FragmentTransaction (FragmentManager manager) { this.manager = manager; }

		public FragmentTransaction Add (int containerViewId, Fragment fragment) { ops.Add (() => manager.Add (containerViewId, fragment)); return this; }
		public FragmentTransaction Replace (int containerViewId, Fragment fragment) { ops.Add (() => manager.Replace (containerViewId, fragment)); return this; }

		public int Commit ()
		{
			Host.Post (() => ops.ForEach (o => o ()));
			// This always returns 0 here. Android returns a negative number unless the transaction
			// was added to the back stack.
			return 0;
		}
	}
}

namespace Android.Support.V4.App
{
	/// <summary>Each page is the fragment GetItem gives, added into the pager.</summary>
	public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		internal readonly FragmentManager manager;

		protected FragmentStatePagerAdapter (FragmentManager fm) { manager = fm; }

		public abstract Fragment GetItem (int position);
	}

	public static class NotificationCompat
	{
		public class Builder : Java.Lang.Object
		{
			readonly Android.App.Notification n = new Android.App.Notification ();

			public Builder (Android.Content.Context context) { }

			public Builder SetAutoCancel (bool autoCancel) { n.autoCancel = autoCancel; return this; }
			public Builder SetOngoing (bool ongoing) { n.ongoing = ongoing; return this; }
			public Builder SetContentIntent (Android.App.PendingIntent intent) { n.contentIntent = intent; return this; }
			public Builder SetContentTitle (string title) { n.title = title; return this; }
			public Builder SetContentText (string text) { n.text = text; return this; }
			/// <summary>
			/// Icon and sound are ignored here. Android sets them on the notification.
			/// </summary>
			public Builder SetSmallIcon (int icon) => this;
			public Builder SetSound (Android.Net.Uri sound) => this;
			/// <summary>
			/// Every call returns the same Notification here. Android builds a new one.
			/// </summary>
			public Android.App.Notification Build () => n;
		}
	}
}

namespace Android.Support.V4.View
{
	using Android.Content;
	using Android.Support.V4.App;
	using Android.Util;

	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }
	}

	/// <summary>Its pages (fragments of a FragmentStatePagerAdapter) are added at the next main-thread turn; only the current one is visible.</summary>
	public class ViewPager : ViewGroup
	{
		PagerAdapter adapter;
		int current;

		public ViewPager (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public PagerAdapter Adapter
		{
			get => adapter;
			set {
				adapter = value;
				if (value is FragmentStatePagerAdapter f)
					Post (() => {
						for (int i = 0; i < f.Count; i++)
							f.manager.Add (this, id, f.GetItem (i));
						Show ();
					});
			}
		}

		/// <summary>Changing it raises PageSelected.</summary>
		public int CurrentItem
		{
			get => current;
			set {
				// An out-of-range value is ignored here, while Android clamps it to the nearest
				// page.
				if (value == current || value < 0 || value >= (adapter?.Count ?? 0))
					return;
				current = value;
				Show ();
				PageSelected?.Invoke (this, new PageSelectedEventArgs (value));
			}
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;

		void Show ()
		{
			for (int i = 0; i < children.Count; i++)
				children [i].Visibility = i == current ? ViewStates.Visible : ViewStates.Gone;
		}

		public class PageSelectedEventArgs : EventArgs
		{
			internal PageSelectedEventArgs (int position) { Position = position; }
			public int Position { get; }
		}
	}
}
