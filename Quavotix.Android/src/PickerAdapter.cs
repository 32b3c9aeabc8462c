/*
 * Draws picker entries as employee or group rows for a ListView. Each row is filled through
 * ViewHelper.UpdatePickerContent with the shared GroupPickerViewModel and the ShowRadioButton
 * setting. loadData swaps in a new entry list and tells the list to redraw.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using CS=IxveZa;

using Quavotix.ViewModels;

namespace Quavotix.Android
{
	public class PickerAdapter : BaseAdapter<PickerDirectoryEntry>
	{
		/// <summary>
		/// Row type ids; Android requires them to stay in the range 0 to ViewTypeCount - 1.
		/// </summary>
		static int TYPE_EMPLOYEE = 0;
		static int TYPE_GROUP = 1;

		GroupPickerViewModel ViewModel;

		public Context Context;
		public List<PickerDirectoryEntry> items = new List<PickerDirectoryEntry> ();
		public bool ShowRadioButton = true;

		public PickerAdapter (Context context, GroupPickerViewModel viewModel)
		{
			this.Context = context;
			ViewModel = viewModel;
		}

		#region implemented abstract members of BaseAdapter

		public override long GetItemId (int position)
		{
			return position;
		}

		public override PickerDirectoryEntry this [int position] {
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override int GetItemViewType (int position)
		{
			PickerDirectoryEntry p = items [position];
			// Any entry that is not a group uses the employee layout, whatever its type.
			if (p.EntryType == DirectoryEntryType.Group) {
				return TYPE_GROUP;
			} else {
				return TYPE_EMPLOYEE;
			}
		}

		public override int ViewTypeCount {
			// With two types, the ListView only hands back a recycled convertView of the same row
			// type.
			get { return 2; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			PickerDirectoryEntry p = items [position];

			var view = convertView;

			var inflater = (LayoutInflater)Context.GetSystemService (Context.LayoutInflaterService);
			var rowType = GetItemViewType (position);

			// A recycled row is reused as it is; only its content is refreshed below.
			if (view == null) {
				if (rowType == TYPE_EMPLOYEE) {
					view = inflater.Inflate (Resource.Layout.PickerRowEmployeeLayout, null);
				} else if (rowType == TYPE_GROUP) {
					view = inflater.Inflate (Resource.Layout.PickerRowGroupLayout, null);
				}
			}

			ViewHelper.UpdatePickerContent (view, p, ViewModel, ShowRadioButton);

			return view;
		}

		#endregion

		public void loadData (List<PickerDirectoryEntry> data)
		{
			// The list is replaced by reference, not copied, so later changes the caller makes to
			// data also change the rows.
			items = data;
			this.NotifyDataSetChanged ();
		}
	}
}
