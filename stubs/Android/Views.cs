// Stand-in for the Android host: views that hold their state (nothing is drawn), the layout and menu inflaters.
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
	[Flags] public enum SoftInput { StateAlwaysHidden = 3, StateVisible = 4, AdjustResize = 16, AdjustPan = 32 }
	[Flags] public enum WindowManagerFlags { ShowWhenLocked = 524288, TurnScreenOn = 2097152, DismissKeyguard = 4194304 }
	[Flags] public enum GravityFlags { Center = 17 }
	public enum FocusSearchDirection { Right = 66 }
	public enum MeasureSpecMode { AtMost = int.MinValue }

	public class View : Java.Lang.Object
	{
		internal int id;
		internal ViewGroup parent;

		public View (Context context) : this (context, null) { }
		public View (Context context, IAttributeSet attrs) { Context = context; }
		public View (Context context, IAttributeSet attrs, int defStyle) : this (context, attrs) { }

		public Context Context { get; }
		public Android.Content.Res.Resources Resources => Context.Resources;
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Selected { get; set; }
		public float Alpha { get; set; } = 1;
		public Java.Lang.Object Tag { get; set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		/// <summary>Nothing is laid out: sizes stay 0.</summary>
		public int Width => 0;
		public int Height => 0;
		public int MeasuredHeight => 0;
		public int PaddingLeft => 0;
		public int PaddingRight => 0;
		public View RootView => parent?.RootView ?? this;
		public event EventHandler Click;

		public View FindViewById (int id) => Find (v => v.id == id);
		public T FindViewById<T> (int id) where T : View => (T)FindViewById (id);
		public View FindViewWithTag (Java.Lang.Object tag) => Find (v => v.Tag != null && v.Tag.Equals (tag));
		public bool Post (Action action) { Host.Post (action); return true; }
		/// <summary>
		/// These three do nothing here, unlike Android, which sets the view's background.
		/// </summary>
		public void SetBackgroundDrawable (Android.Graphics.Drawables.Drawable d) { }
		public void SetBackgroundResource (int resid) { }
		public void SetBackgroundColor (Android.Graphics.Color color) { }

		public void BringToFront ()
		{
			if (parent != null) {
				parent.children.Remove (this);
				parent.children.Add (this);
			}
		}

		public static View Inflate (Context context, int resource, ViewGroup root) => new LayoutInflater (context).Inflate (resource, root);

		protected virtual void OnMeasure (int widthMeasureSpec, int heightMeasureSpec) { }
		protected virtual void OnSizeChanged (int w, int h, int oldw, int oldh) { }

		internal virtual View Find (Func<View, bool> match) => match (this) ? this : null;
		/// <summary>A touch: a view without a click handler passes it to its parent; a list's row makes the list's item click.</summary>
		internal virtual void PerformClick ()
		{
			if (Click != null)
				Click (this, EventArgs.Empty);
			else if (parent is AdapterView a)
				a.PerformItemClick (a.Rows.ElementAt (a.children.IndexOf (this)));
			else
				parent?.PerformClick ();
		}

		public interface IOnFocusChangeListener
		{
			void OnFocusChange (View v, bool hasFocus);
		}

		public static class MeasureSpec
		{
			public static int MakeMeasureSpec (int size, MeasureSpecMode mode) => (size & 0x3fffffff) | (int)mode;
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> children = new List<View> ();

		public ViewGroup (Context context) : base (context) { }
		public ViewGroup (Context context, IAttributeSet attrs) : base (context, attrs) { }
		public ViewGroup (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs) { }

		public void AddView (View child)
		{
			child.parent?.children.Remove (child);
			child.parent = this;
			children.Add (child);
		}

		public void RemoveAllViews () => RemoveAll ();
		public View GetChildAt (int index) => index >= 0 && index < children.Count ? children [index] : null;

		internal void RemoveAll ()
		{
			foreach (var c in children)
				c.parent = null;
			children.Clear ();
		}

		internal override View Find (Func<View, bool> match) => base.Find (match) ?? children.Select (c => c.Find (match)).FirstOrDefault (v => v != null);

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1, WrapContent = -2;

			public LayoutParams (int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }
			public int Height { get; set; }
		}

		public class MarginLayoutParams : LayoutParams
		{
			public MarginLayoutParams (int width, int height) : base (width, height) { }
			public int BottomMargin { get; set; }
			public int RightMargin { get; set; }
		}
	}

	public class Window : Java.Lang.Object
	{
		internal WindowManagerFlags flags;

		internal Window (View decor) { DecorView = decor; }
		public View DecorView { get; }
		public void SetBackgroundDrawableResource (int resId) { }
		public void AddFlags (WindowManagerFlags flags) => this.flags |= flags;
		public void ClearFlags (WindowManagerFlags flags) => this.flags &= ~flags;
	}

	/// <summary>Builds views from the app's Resources/layout/NAME.xml: id, text, hint, visibility and enabled are read; custom views by full class name;
	/// &lt;include layout="@layout/NAME"/&gt; and a &lt;merge&gt; root are taken in.</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		readonly Context context;

		internal LayoutInflater (Context context) { this.context = context; }

		public static LayoutInflater From (Context context) => new LayoutInflater (context);
		public static LayoutInflater FromContext (Context context) => new LayoutInflater (context);

		public View Inflate (int resource, ViewGroup root) => Inflate (resource, root, root != null);

		public View Inflate (int resource, ViewGroup root, bool attachToRoot)
		{
			var x = Host.Xml (resource);
			// With a merge root, a null root fails here with a NullReferenceException, and
			// attachToRoot is ignored. Android throws an InflateException unless a root is given
			// and attachToRoot is true.
			if (x.Name.LocalName == "merge") {
				foreach (var c in x.Elements ())
					root.AddView (Build (c));
				return root;
			}
			var v = Build (x);
			if (root == null || !attachToRoot)
				return v;
			root.AddView (v);
			return root;
		}

		View Build (XElement e)
		{
			string name = e.Name.LocalName;
			string A (string a) => (string)e.Attribute (Host.AndroidNs + a);
			if (name == "include") {
				var layout = (string)e.Attribute ("layout");
				var inc = Build (Host.Xml ("layout", layout.Substring (layout.IndexOf ('/') + 1)));
				if (A ("id") is string iid)
					inc.id = Id (iid);
				return inc;
			}
			var t = name.Contains ('.') ? AppDomain.CurrentDomain.GetAssemblies ().Select (a => a.GetType (name)).FirstOrDefault (t => t != null)
				: typeof (View).Assembly.GetType ("Android.Widget." + name) ?? typeof (View).Assembly.GetType ("Android.Views." + name);
			var v = (View)Activator.CreateInstance (t ?? throw new InvalidOperationException ("layout: no view class " + name), context, new Attributes ());
			if (A ("id") is string id)
				v.id = Id (id);
			if (A ("text") is string text && v is TextView tv)
				tv.Text = Host.Text (text);
			if (A ("hint") is string hint && v is TextView hv)
				hv.Hint = Host.Text (hint);
			v.Visibility = A ("visibility") == "gone" ? ViewStates.Gone : A ("visibility") == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			v.Enabled = A ("enabled") != "false";
			if (v is ViewGroup g)
				foreach (var c in e.Elements ())
					g.AddView (Build (c));
			return v;
		}

		static int Id (string id)
		{
			var name = id.Substring (id.IndexOf ('/') + 1);
			return id.StartsWith ("@android:") ? Host.AndroidId (name) : Host.IdOf ("Id", name);
		}

		sealed class Attributes : Java.Lang.Object, IAttributeSet { }
	}

	/// <summary>Reads the items (id, title, visible) of the app's Resources/menu/NAME.xml.</summary>
	public class MenuInflater : Java.Lang.Object
	{
		internal MenuInflater (Context context) { }

		public void Inflate (int menuRes, IMenu menu)
		{
			var m = (ContextMenu)menu;
			foreach (var e in Host.Xml (menuRes).Descendants ("item")) {
				string A (string a) => (string)e.Attribute (Host.AndroidNs + a);
				var id = A ("id");
				m.items.Add (new ContextMenu.Item {
					itemId = id == null ? 0 : Host.IdOf ("Id", id.Substring (id.IndexOf ('/') + 1)),
					title = A ("title") is string t ? Host.Text (t) : "",
					visible = A ("visible") != "false"
				});
			}
		}
	}

	public interface IMenu
	{
		IMenuItem FindItem (int id);
	}

	public interface IContextMenu : IMenu
	{
		IContextMenu SetHeaderTitle (string title);
	}

	public interface IContextMenuContextMenuInfo { }

	public interface IMenuItem
	{
		int ItemId { get; }
		IMenuItem SetVisible (bool visible);
		IMenuItem SetTitle (string title);
	}

	sealed class ContextMenu : Java.Lang.Object, IContextMenu
	{
		internal string header;
		internal readonly List<Item> items = new List<Item> ();

		public IMenuItem FindItem (int id) => items.FirstOrDefault (i => i.itemId == id);
		public IContextMenu SetHeaderTitle (string title) { header = title; return this; }

		internal sealed class Item : Java.Lang.Object, IMenuItem
		{
			internal int itemId;
			internal string title;
			internal bool visible;

			public int ItemId => itemId;
			public IMenuItem SetVisible (bool visible) { this.visible = visible; return this; }
			public IMenuItem SetTitle (string title) { this.title = title; return this; }
		}
	}
}

namespace Android.Views.Animations
{
	public class Animation : Java.Lang.Object
	{
		public long Duration { get; set; }
		protected virtual void ApplyTransformation (float interpolatedTime, Transformation t) { }
	}

	public class Transformation : Java.Lang.Object
	{
		public Android.Graphics.Matrix Matrix { get; } = new Android.Graphics.Matrix ();
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Next = 5 }
}

namespace Android.Widget
{
	using Android.Views;
	using Android.Views.InputMethods;

	public enum Orientation { Horizontal = 0 }
	public enum LayoutRules { AlignParentRight = 11, AlignParentBottom = 12 }

	public class FrameLayout : ViewGroup
	{
		public FrameLayout (Context context) : base (context) { }
		public FrameLayout (Context context, IAttributeSet attrs) : base (context, attrs) { }
		public FrameLayout (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout (Context context) : base (context) { }
		public LinearLayout (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public Orientation Orientation { get; set; }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout (Context context) : base (context) { }
		public RelativeLayout (Context context, IAttributeSet attrs) : base (context, attrs) { }
		public RelativeLayout (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs) { }

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams (int width, int height) : base (width, height) { }
			/// <summary>
			/// The rule is ignored here. Android keeps it for layout.
			/// </summary>
			public void AddRule (LayoutRules verb) { }
		}
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView (Context context) : base (context) { }
		public HorizontalScrollView (Context context, IAttributeSet attrs) : base (context, attrs) { }
		public HorizontalScrollView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs) { }

		public bool FullScroll (FocusSearchDirection direction) => true;
	}

	public class TextView : View
	{
		string text = "";

		public TextView (Context context) : base (context) { }
		public TextView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		/// <summary>Setting it raises TextChanged.</summary>
		public string Text
		{
			get => text;
			set {
				text = value ?? "";
				TextChanged?.Invoke (this, new TextChangedEventArgs (text));
			}
		}

		public string Hint { get; set; }
		public float TextSize { get; set; } = 14;
		public Android.Graphics.Typeface Typeface { get; set; }
		public InputTypes InputType { get; set; }
		public TextPaint Paint { get; } = new TextPaint ();
		/// <summary>
		/// The color here and the line limit below are ignored. Android applies both.
		/// </summary>
		public void SetTextColor (Android.Graphics.Color color) { }
		public void SetMaxLines (int maxlines) { }
		public void SetText (int resid) => Text = Resources.GetString (resid);

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>The keyboard's action key (e.g. Next) on this field.</summary>
		internal void PerformEditorAction (ImeAction action) => EditorAction?.Invoke (this, new EditorActionEventArgs (action));

		public class EditorActionEventArgs : EventArgs
		{
			internal EditorActionEventArgs (ImeAction actionId) { ActionId = actionId; }
			public ImeAction ActionId { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText (Context context, IAttributeSet attrs) : base (context, attrs) { }
	}

	public class Button : TextView
	{
		public Button (Context context, IAttributeSet attrs) : base (context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView (Context context) : base (context) { }
		public ImageView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		/// <summary>What it shows, kept and never drawn.</summary>
		internal object image;

		public void SetImageBitmap (Android.Graphics.Bitmap bm) => image = bm;
		public void SetImageResource (int resId) => image = resId;
		public void SetImageDrawable (Android.Graphics.Drawables.Drawable drawable) => image = drawable;
	}

	/// <summary>Its rows (children) are rebuilt through the adapter's GetView at the next main-thread turn after a change.</summary>
	public abstract class AdapterView : ViewGroup
	{
		IAdapter adapter;
		bool dirty;

		protected AdapterView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		internal IAdapter RowAdapter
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

		/// <summary>Row `position` was tapped.</summary>
		internal abstract void PerformItemClick (int position);

		/// <summary>How many rows a tap can reach.</summary>
		internal virtual int RowCount => children.Count;

		/// <summary>The rows shown: all of them (a spinner shows its selected one).</summary>
		internal virtual IEnumerable<int> Rows => Enumerable.Range (0, adapter?.Count ?? 0);

		internal void Refresh ()
		{
			if (dirty)
				return;
			dirty = true;
			Post (() => {
				dirty = false;
				RemoveAll ();
				foreach (var i in Rows)
					AddView (adapter.GetView (i, null, this));
			});
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs (AdapterView parent, View view, int position, long id) { Position = position; }
			public int Position { get; }
		}

		public class ItemSelectedEventArgs : EventArgs
		{
			internal ItemSelectedEventArgs (int position) { Position = position; }
			public int Position { get; }
		}
	}

	public class ListView : AdapterView
	{
		public ListView (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public IListAdapter Adapter { get => (IListAdapter)RowAdapter; set => RowAdapter = value; }
		public bool ItemsCanFocus { get; set; }
		public int FirstVisiblePosition => 0;
		public int LastVisiblePosition => children.Count - 1;

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal override void PerformItemClick (int position) => ItemClick?.Invoke (this, new ItemClickEventArgs (this, children [position], position, position));
	}

	public class GridView : AdapterView
	{
		public GridView (Context context) : base (context, null) { }
		public GridView (Context context, IAttributeSet attrs) : base (context, attrs) { }
		public GridView (Context context, IAttributeSet attrs, int defStyle) : base (context, attrs) { }

		public IListAdapter Adapter { get => (IListAdapter)RowAdapter; set => RowAdapter = value; }
		/// <summary>
		/// This is ignored here. Android lays the grid out in that many columns.
		/// </summary>
		public void SetNumColumns (int numColumns) { }

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal override void PerformItemClick (int position) => ItemClick?.Invoke (this, new ItemClickEventArgs (this, children [position], position, position));
	}

	/// <summary>Shows its selected row; a tap opens all its rows as a dropdown (a dialog of items), and picking row N selects it.</summary>
	public class Spinner : AdapterView
	{
		int selected;

		public Spinner (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public ISpinnerAdapter Adapter { get => (ISpinnerAdapter)RowAdapter; set => RowAdapter = value; }

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;

		public void SetSelection (int position)
		{
			selected = position;
			Refresh ();
		}

		internal override IEnumerable<int> Rows => selected < (Adapter?.Count ?? 0) ? new[] { selected } : new int[0];
		internal override int RowCount => Adapter?.Count ?? 0;

		internal override void PerformClick ()
		{
			var d = new Android.App.AlertDialog (Context) { items = Enumerable.Range (0, RowCount).Select (i => (Adapter.GetView (i, null, this).Find (v => v is TextView) as TextView)?.Text).ToArray () };
			d.itemClick = (s, e) => PerformItemClick (e.Which);
			d.Show ();
		}

		/// <summary>ItemSelected is raised only when the selection changes.</summary>
		internal override void PerformItemClick (int position)
		{
			if (position == selected)
				return;
			SetSelection (position);
			ItemSelected?.Invoke (this, new ItemSelectedEventArgs (position));
		}
	}

	/// <summary>Its query field is an inner EditText (android:id/search_src_text): typing calls OnQueryTextChange, its action key OnQueryTextSubmit.</summary>
	public class SearchView : LinearLayout
	{
		readonly EditText query;
		IOnQueryTextListener listener;
		IOnCloseListener closeListener;

		public SearchView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
			AddView (new View (context) { id = Host.AndroidId ("search_plate") });
			AddView (new ImageView (context) { id = Host.AndroidId ("search_mag_icon") });
			AddView (query = new EditText (context, null) { id = Host.AndroidId ("search_src_text") });
			query.TextChanged += (s, e) => listener?.OnQueryTextChange (query.Text);
			query.EditorAction += (s, e) => listener?.OnQueryTextSubmit (query.Text);
		}

		public void SetIconifiedByDefault (bool iconified) { }
		public void SetOnQueryTextListener (IOnQueryTextListener listener) => this.listener = listener;
		public void SetOnCloseListener (IOnCloseListener listener) => closeListener = listener;
		public void SetOnQueryTextFocusChangeListener (IOnFocusChangeListener listener) { }
		public void SetQueryHint (string hint) => query.Hint = hint;
		public void ClearFocus () { }

		public void SetQuery (string query, bool submit)
		{
			this.query.Text = query;
			if (submit)
				listener?.OnQueryTextSubmit (query);
		}

		public interface IOnQueryTextListener
		{
			bool OnQueryTextChange (string newText);
			bool OnQueryTextSubmit (string query);
		}

		public interface IOnCloseListener
		{
			bool OnClose ();
		}
	}

	/// <summary>Setup finds its @android:id/tabs child; each added tab's indicator goes there, and tapping it makes that tab current.</summary>
	public class TabHost : FrameLayout
	{
		readonly List<TabSpec> tabs = new List<TabSpec> ();
		ViewGroup widget;
		int current;

		public TabHost (Context context) : base (context) { }
		public TabHost (Context context, IAttributeSet attrs) : base (context, attrs) { }

		public void Setup () => widget = FindViewById (Host.AndroidId ("tabs")) as ViewGroup;
		public TabSpec NewTabSpec (string tag) => new TabSpec (tag);

		public void AddTab (TabSpec tabSpec)
		{
			int index = tabs.Count;
			tabs.Add (tabSpec);
			if (tabSpec.indicator != null) {
				widget?.AddView (tabSpec.indicator);
				tabSpec.indicator.Click += (s, e) => CurrentTab = index;
				tabSpec.indicator.Selected = index == current;
			}
		}

		/// <summary>Changing it raises TabChanged.</summary>
		public int CurrentTab
		{
			get => current;
			set {
				if (value == current || value < 0 || value >= tabs.Count)
					return;
				current = value;
				for (int i = 0; i < tabs.Count; i++)
					if (tabs [i].indicator != null)
						tabs [i].indicator.Selected = i == value;
				TabChanged?.Invoke (this, new TabChangeEventArgs ());
			}
		}

		public event EventHandler<TabChangeEventArgs> TabChanged;

		public virtual void OnTouchModeChanged (bool isInTouchMode) { }

		public class TabSpec : Java.Lang.Object
		{
			internal readonly string tag;
			internal View indicator;

			internal TabSpec (string tag) { this.tag = tag; }

			public TabSpec SetIndicator (View view) { indicator = view; return this; }
			/// <summary>
			/// The view id is ignored here. Android shows that view while the tab is current.
			/// </summary>
			public TabSpec SetContent (int viewId) => this;
		}

		public class TabChangeEventArgs : EventArgs { }
	}

	public interface IAdapter
	{
		int Count { get; }
		View GetView (int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action changed;

		public abstract int Count { get; }
		public abstract long GetItemId (int position);
		public abstract View GetView (int position, View convertView, ViewGroup parent);
		public virtual int GetItemViewType (int position) => 0;
		public virtual int ViewTypeCount => 1;
		public void NotifyDataSetChanged () => changed?.Invoke ();
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this [int position] { get; }
	}

	/// <summary>Each row inflates the resource and shows the item's text in the textViewResourceId view (or in the row itself when that is 0).</summary>
	public class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource, field;
		internal readonly IList objects;

		public ArrayAdapter (Context context, int resource) : this (context, resource, 0, new ArrayList ()) { }

		public ArrayAdapter (Context context, int resource, int textViewResourceId, IList objects)
		{
			this.context = context;
			this.resource = resource;
			field = textViewResourceId;
			this.objects = objects;
		}

		public override int Count => objects.Count;
		public override long GetItemId (int position) => position;

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var v = convertView ?? new LayoutInflater (context).Inflate (resource, parent, false);
			((TextView)(field == 0 ? v : v.FindViewById (field))).Text = objects [position]?.ToString ();
			return v;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter (Context context, int textViewResourceId, T[] objects) : base (context, textViewResourceId, 0, objects) { }

		/// <summary>
		/// This is ignored here, so the spinner's dropdown rows use the main resource. Android uses
		/// this layout for them.
		/// </summary>
		public void SetDropDownViewResource (int resource) { }
		public T GetItem (int position) => (T)objects [position];
	}

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>Shown toasts are noted for the device's next screen.</summary>
	public class Toast : Java.Lang.Object
	{
		string text;

		/// <summary>
		/// The duration is ignored here, unlike Android's toast.
		/// </summary>
		public static Toast MakeText (Context context, string text, ToastLength duration) => new Toast { text = text };
		public void SetGravity (GravityFlags gravity, int xOffset, int yOffset) { }
		public void Show () => Host.Post (() => Host.Notes.Add ("toast: " + text));
	}
}

namespace Android.Text
{
	[Flags] public enum InputTypes { ClassText = 1, ClassPhone = 3, TextVariationEmailAddress = 32 }

	public class TextChangedEventArgs : EventArgs
	{
		internal TextChangedEventArgs (string text) { Text = text; }
		public IEnumerable<char> Text { get; }
	}

	/// <summary>Measures text as 0.6 of the text size a character.</summary>
	public class TextPaint : Java.Lang.Object
	{
		public float TextSize { get; set; } = 14;
		public float MeasureText (string text) => (text?.Length ?? 0) * TextSize * 0.6f;
	}
}

namespace Android.Util
{
	public interface IAttributeSet { }

	/// <summary>Writes "D/TAG: message" lines to stderr.</summary>
	public static class Log
	{
		public static int Debug (string tag, string msg) => Write ('D', tag, msg);
		public static int Error (string tag, string msg) => Write ('E', tag, msg);
		public static int Verbose (string tag, string msg) => Write ('V', tag, msg);

		static int Write (char level, string tag, string msg)
		{
			Console.Error.WriteLine ($"{level}/{tag}: {msg}");
			return msg?.Length ?? 0;
		}
	}
}
