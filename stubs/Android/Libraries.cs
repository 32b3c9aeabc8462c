// Stand-in for the Android host's libraries: SlidingMenuSharp and ModernHttpClient resource ids, Crittercism.
namespace SlidingMenuSharp
{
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
