using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using IxveZa;

using Quavotix.ViewModels;

namespace Quavotix.Android
{
	/// <summary>
	/// Rows for the directory and its search results: section headers, employees, groups and
	/// empty-state prompts, each with its own layout.
	/// </summary>
	public class DirectoryAdapter : BaseAdapter<DirectoryEntry>
	{
		/// <summary>
		/// View types must run from 0 to ViewTypeCount - 1, here 0 to 3.
		/// </summary>
		static int TYPE_EMPLOYEE = 0;
		static int TYPE_GROUP = 1;
		static int TYPE_HEADER = 2;
		static int TYPE_EMPTY = 3;

		Activity context;
		public List<DirectoryEntry> items = new List<DirectoryEntry> ();
		public bool DarkBackground = true;

		/// <summary>
		/// Raised by the call and chat buttons of an employee row.
		/// </summary>
		public event EventHandler<EmployeeEventArgs> CallButtonClicked;
		public event EventHandler<EmployeeEventArgs> ChatButtonClicked;

		public DirectoryAdapter (Activity context)
		{
			this.context = context;
		}

		#region implemented abstract members of BaseAdapter

		public override long GetItemId (int position)
		{
			// The id is the position, so ids are not stable across loadData.
			return position;
		}

		public override DirectoryEntry this [int position] {
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override int GetItemViewType (int position)
		{
			var type = items [position].EntryType;
			// Invite entries share the employee layout and are cast to EmployeeDirectoryEntry
			// below.
			if (type == DirectoryEntryType.Employee || type == DirectoryEntryType.Invite) {
				return TYPE_EMPLOYEE;
			} else if (type == DirectoryEntryType.Group) {
				return TYPE_GROUP;
			} else if (type == DirectoryEntryType.SectionHeader) {
				return TYPE_HEADER;
			}
			// Every other entry type uses the empty layout.
			return TYPE_EMPTY;
		}

		public override int ViewTypeCount {
			get { return 4; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			DirectoryEntry entry = items [position];
			var rowType = GetItemViewType (position);
			var view = convertView;

			if (rowType == TYPE_EMPLOYEE) {
				// Click handlers are attached only when the row is inflated. A recycled row keeps
				// its handlers and gets no second set.
				if (view == null) {
					view = context.LayoutInflater.Inflate (Resource.Layout.directory_employee_content, null);
					// The buttons carry their row's position, so a recycled row reports the entry
					// it shows now.
					view.FindViewById<Button> (Resource.Id.BtnCall).Click += (sender, e) => OnButtonClicked (CallButtonClicked, (View)sender);
					view.FindViewById<Button> (Resource.Id.BtnChat).Click += (sender, e) => OnButtonClicked (ChatButtonClicked, (View)sender);
				}
				// The tags must be refreshed on every bind, or a recycled row would report its old
				// entry.
				view.FindViewById<Button> (Resource.Id.BtnCall).Tag = position;
				view.FindViewById<Button> (Resource.Id.BtnChat).Tag = position;
				view.UpdateDirectoryEmployeeContent ((EmployeeDirectoryEntry)entry, DarkBackground);
			} else if (rowType == TYPE_GROUP) {
				view = view ?? context.LayoutInflater.Inflate (Resource.Layout.directory_group_content, null);
				view.UpdateDirectoryGroupContent ((GroupDirectoryEntry)entry);
			} else if (rowType == TYPE_HEADER) {
				view = view ?? context.LayoutInflater.Inflate (Resource.Layout.directory_section_header_content, null);
				view.UpdateDirectorySectionHeader ((SectionHeaderDirectoryEntry)entry);
			} else {
				view = view ?? context.LayoutInflater.Inflate (Resource.Layout.directory_empty_content, null);
				// Other entries in this layout keep whatever the recycled view showed.
				if (entry is EmptyStateDirectoryEntry) {
					view.UpdateDirectoryEmptyContent ((EmptyStateDirectoryEntry)entry);
				}
			}
			return view;
		}

		#endregion

		void OnButtonClicked (EventHandler<EmployeeEventArgs> handler, View button)
		{
			// A row that is no longer an employee entry raises nothing, and neither does an event
			// without handlers.
			var entry = items [(int)button.Tag] as EmployeeDirectoryEntry;
			if (handler != null && entry != null) {
				handler (this, new EmployeeEventArgs (entry.Employee));
			}
		}

		/// <summary>
		/// Flattens the sections into rows, each titled section under its header row.
		/// </summary>
		public void loadData (List<DirectorySection> sections)
		{
			var data = new List<DirectoryEntry> ();
			foreach (var section in sections) {
				if (section.ShowHeader) {
					// The header row goes right before the section's own entries.
					data.Add (new SectionHeaderDirectoryEntry (section));
				}
				data.AddRange (section.Entries);
			}
			loadData (data);
		}

		public void loadData (List<DirectoryEntry> data)
		{
			// The list is kept as given, not copied.
			items = data;
			this.NotifyDataSetChanged ();
		}
	}
}
