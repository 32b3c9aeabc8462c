// Stand-in for the Android host's libraries: SlidingMenuSharp (the menu and its resource ids), ModernHttpClient resource ids, Crittercism.
using System;
using Android.App;
using Android.Content;
using Android.Views;

namespace SlidingMenuSharp
{
	public enum MenuMode { Left = 0 }
	public enum TouchMode { Fullscreen = 1 }
	public enum SlideStyle { Content = 1 }

	/// <summary>Attached into the activity's window, so the activity's FindViewById finds the menu's views; shown (visible) only while open.</summary>
	public class SlidingMenu : ViewGroup
	{
		public SlidingMenu (Context context) : base (context) { Visibility = ViewStates.Gone; }

		public MenuMode Mode { get; set; }
		public TouchMode TouchModeAbove { get; set; }
		/// <summary>
		/// These setters store nothing, so the stub applies no shadow and no behind offset.
		/// </summary>
		public int ShadowWidthRes { set { } }
		public int ShadowDrawableRes { set { } }
		public int BehindOffsetRes { set { } }
		public bool IsMenuShowing => Visibility == ViewStates.Visible;

		public event EventHandler Opened;
		public event EventHandler Closed;

		public void AttachToActivity (Activity activity, SlideStyle slideStyle) => ((ViewGroup)activity.Window.DecorView).AddView (this);

		public void SetMenu (View v)
		{
			RemoveAllViews ();
			AddView (v);
		}

		public void ShowMenu ()
		{
			if (IsMenuShowing)
				return;
			Visibility = ViewStates.Visible;
			Opened?.Invoke (this, EventArgs.Empty);
		}

		public void ShowContent (bool animate)
		{
			if (!IsMenuShowing)
				return;
			Visibility = ViewStates.Gone;
			Closed?.Invoke (this, EventArgs.Empty);
		}
	}

	/// <summary>Ids the app's Resource.UpdateIdValues copies in.</summary>
	public class Resource
	{
		public class Attribute
		{
			public static int behindOffset, behindScrollScale, behindWidth, fadeDegree, fadeEnabled, mode, selectorDrawable, selectorEnabled,
				shadowDrawable, shadowWidth, touchModeAbove, touchModeBehind, viewAbove, viewBehind;
		}

		public class Id
		{
			public static int fullscreen, left, margin, right, selected_view, slidingmenumain;
		}

		public class Layout
		{
			public static int slidingmenumain;
		}

		public class Styleable
		{
			public static int[] SlidingMenu;
			public static int SlidingMenu_behindOffset, SlidingMenu_behindScrollScale, SlidingMenu_behindWidth, SlidingMenu_fadeDegree,
				SlidingMenu_fadeEnabled, SlidingMenu_mode, SlidingMenu_selectorDrawable, SlidingMenu_selectorEnabled, SlidingMenu_shadowDrawable,
				SlidingMenu_shadowWidth, SlidingMenu_touchModeAbove, SlidingMenu_touchModeBehind, SlidingMenu_viewAbove, SlidingMenu_viewBehind;
		}
	}
}

namespace ModernHttpClient
{
	public class Resource
	{
		public class String
		{
			public static int library_name;
		}
	}
}

namespace CrittercismAndroid
{
	/// <summary>Records what it is given; reports nothing.</summary>
	public static class Crittercism
	{
		internal static string AppId, UserName;

		public static void Init (Android.Content.Context context, string appId) => AppId = appId;
		public static void SetUserName (string username) => UserName = username;
	}
}
