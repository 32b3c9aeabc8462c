// Stand-in for the Android host: the Support library's fragments.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.App
{
	using View = Android.Views.View;

	/// <summary>Passes its own pause, stop and post-resume on to its fragments.</summary>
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

		public virtual void OnCreate (Bundle savedInstanceState) { }
		public virtual View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
		public virtual void OnResume () { }
		public virtual void OnPause () { }
		public virtual void OnStop () { }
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
			f.container = container;
			f.Activity = activity;
			added.Add (f);
			f.OnCreate (null);
			f.view = f.OnCreateView (activity.LayoutInflater, box, null);
			if (f.view != null)
				box.AddView (f.view);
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
			return 0;
		}
	}
}

namespace Android.Support.V4.View
{
	/// <summary>Only here because the app imports this namespace.</summary>
	public abstract class PagerAdapter : Java.Lang.Object { }
}
