// Placeholder for MainActivity.cs while the main screens are not in the build yet: the sign-in
// screens hand on to it. It goes once MainActivity.cs compiles.
namespace Quavotix.Android
{
	public class MainActivity : global::Android.Support.V4.App.FragmentActivity
	{
		public class MainActivityArgs
		{
		}
	}
}
