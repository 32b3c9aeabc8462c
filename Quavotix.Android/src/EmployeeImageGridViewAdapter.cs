using Android.App;
using Android.Views;
using Android.Widget;
using IxveZa;

namespace Quavotix.Android
{
	/// <summary>
	/// One picture per employee, for EmployeeImageGridView.
	/// </summary>
	public class EmployeeImageGridViewAdapter : BaseAdapter<ClEmployee>
	{
		Activity context;
		ClEmployee[] employees;

		public EmployeeImageGridViewAdapter (Activity context, ClEmployee[] employees)
		{
			this.context = context;
			// The array is held, not copied.
			this.employees = employees;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override ClEmployee this [int position] {
			get { return employees [position]; }
		}

		public override int Count {
			get { return employees.Length; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// A recycled cell is reused as it is; only its picture is changed.
			var view = convertView ?? context.LayoutInflater.Inflate (Resource.Layout.EmployeeImageGridRow, null);
			view.FindViewById<ProfileImageView> (Resource.Id.employeeImageGrid).UpdateEmployee (employees [position], true);
			return view;
		}
	}
}
