using Android.Content;
using Android.Util;
using Android.Widget;

namespace Quavotix.Android
{
	/// <summary>
	/// The members' pictures of a group row, set through Adapter.
	/// </summary>
	public class EmployeeImageGridView : GridView
	{
		public EmployeeImageGridView (Context context) : base (context)
		{
		}

		public EmployeeImageGridView (Context context, IAttributeSet attrs) : base (context, attrs)
		{
		}
	}
}
