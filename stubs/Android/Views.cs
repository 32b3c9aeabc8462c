// Stand-in for the Android host: views that hold their state (nothing is drawn) and the layout inflater.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { NoTitle = 1 }
	[Flags] public enum SoftInput { StateAlwaysHidden = 3, AdjustResize = 16 }

	public class View : Java.Lang.Object
	{
		internal int id;
		internal ViewGroup parent;

		public View (Context context, IAttributeSet attrs) { Context = context; }

		public Context Context { get; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public Java.Lang.Object Tag { get; set; }
		public event EventHandler Click;

		public View FindViewById (int id) => Find (id);
		public T FindViewById<T> (int id) where T : View => (T)Find (id);
		public bool Post (Action action) { Host.Post (action); return true; }

		internal virtual View Find (int id) => this.id == id ? this : null;
		internal void PerformClick () => Click?.Invoke (this, EventArgs.Empty);
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View> ();

		public ViewGroup (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public void AddView (View child)
		{
			child.parent?.children.Remove (child);
			child.parent = this;
			children.Add (child);
		}

		internal void RemoveAll ()
		{
			foreach (var c in children)
				c.parent = null;
			children.Clear ();
		}

		internal override View Find (int id) => base.Find (id) ?? children.Select (c => c.Find (id)).FirstOrDefault (v => v != null);
	}

	public class Window : Java.Lang.Object
	{
		internal Window () { }
		public void SetBackgroundDrawableResource (int resId) { }
	}

	/// <summary>Builds views from the app's Resources/layout/NAME.xml: id, text, visibility and enabled are read; custom views by full class name.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		internal LayoutInflater (Context context) { this.context = context; }

		public View Inflate (int resource, ViewGroup root) => Inflate (resource, root, root != null);

		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			var v = Build (Host.Xml (resource));
			if (root == null || !attachToRoot)
				return v;
			root.AddView (v);
			return root;
		}

		View Build (XElement e)
		{
			string name = e.Name.LocalName;
			string A (string a) => (string)e.Attribute (Host.AndroidNs + a);
			var t = name.Contains ('.') ? AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (name)).FirstOrDefault (t => t != null)
				: typeof (View).Assembly.GetType ("Android.Widget." + name) ?? typeof (View).Assembly.GetType ("Android.Views." + name);
			var v = (View)Activator.CreateInstance (t ?? throw new InvalidOperationException ("layout: no view class " + name), context, new Attributes ());
			if (A ("id") is string id)
				v.id = Host.IdOf ("Id", id.Substring (id.IndexOf ('/') + 1));
			if (A ("text") is string text && v is TextView tv)
				tv.Text = text.StartsWith ("@string/") ? Host.Value ("string", text.Substring (8)) : text;
			v.Visibility = A ("visibility") == "gone" ? ViewStates.Gone : A ("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			v.Enabled = A ("enabled") != "false";
			if (v is ViewGroup g)
				foreach (var c in e.Elements ())
					g.AddView (Build (c));
			return v;
		}

		sealed class Attributes : Java.Lang.Object, IAttributeSet { }
	}
}

namespace Android.Widget
{
	using Android.Views;

	public class FrameLayout : ViewGroup
	{
		public FrameLayout (Context context, IAttributeSet attrs) : base (context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context context, IAttributeSet attrs) : base (context, attrs) { }
	}

	public class TextView : View
	{
		string text = "";

		public TextView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		/// <summary>Setting it raises TextChanged.</summary>
		public string Text
		{
			get => text;
			set {
				text = value ?? "";
				TextChanged?.Invoke (this, new TextChangedEventArgs ());
			}
		}

		public event EventHandler<TextChangedEventArgs> TextChanged;
	}

	public class EditText : TextView
	{
		public EditText (Context context, IAttributeSet attrs) : base (context, attrs) { }
	}

	public class Button : TextView
	{
		public Button (Context context, IAttributeSet attrs) : base (context, attrs) { }
	}

	public abstract class AdapterView : ViewGroup
	{
		protected AdapterView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id) { Position = position; }
			public int Position { get; }
		}
	}

	/// <summary>Its rows (children) are rebuilt through the adapter's GetView at the next main-thread turn after a change.</summary>
	public class ListView : AdapterView
	{
		IListAdapter adapter;
		bool dirty;

		public ListView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public IListAdapter Adapter
		{
			get => adapter;
			set {
				if (adapter is BaseAdapter old)
					old.changed -= Refresh;
				adapter = value;
				if (value is BaseAdapter b)
					b.changed += Refresh;
				Refresh ();
			}
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal void PerformItemClick (int position) => ItemClick?.Invoke (this, new ItemClickEventArgs (this, children [position], position, position));

		void Refresh ()
		{
			if (dirty)
				return;
			dirty = true;
			Post (() => {
				dirty = false;
				RemoveAll ();
				for (int i = 0; i < (adapter?.Count ?? 0); i++)
					AddView (adapter.GetView (i, null, this));
			});
		}
	}

	public interface IListAdapter
	{
		int Count { get; }
		View GetView (int position, View convertView, ViewGroup parent);
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
	{
		internal event Action changed;

		public abstract int Count { get; }
		public abstract View GetView (int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged () => changed?.Invoke ();
	}

	/// <summary>Each row inflates the resource and shows the item's text in the textViewResourceId view.</summary>
	public class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource, field;
		readonly IList objects;

		public ArrayAdapter (Context context, int resource, int textViewResourceId, IList objects)
		{
			this.context = context;
			this.resource = resource;
			field = textViewResourceId;
			this.objects = objects;
		}

		public override int Count => objects.Count;

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var v = convertView ?? new LayoutInflater (context).Inflate (resource, parent, false);
			((TextView)v.FindViewById (field)).Text = objects [position]?.ToString ();
			return v;
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>Shown toasts are noted for the device's next screen.</summary>
	public class Toast : Java.Lang.Object
	{
		string text;

		public static Toast MakeText (Context context, string text, ToastLength duration) => new Toast { text = text };
		public void Show () => Host.Post (() => Host.Notes.Add ("toast: " + text));
	}
}

namespace Android.Text
{
	public class TextChangedEventArgs : EventArgs { }
}

namespace Android.Util
{
	public interface IAttributeSet { }

	/// <summary>Writes "D/TAG: message" lines to stderr.</summary>
	public static class Log
	{
		public static int Debug (string tag, string msg) => Write ('D', tag, msg);
		public static int Verbose (string tag, string msg) => Write ('V', tag, msg);

		static int Write (char level, string tag, string msg)
		{
			Console.Error.WriteLine ($"{level}/{tag}: {msg}");
			return msg?.Length ?? 0;
		}
	}
}
