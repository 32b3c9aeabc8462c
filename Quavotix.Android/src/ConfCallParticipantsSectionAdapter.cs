/*
 * Shows conference-call participants as a list with one row per section, where each row holds a
 * grid of that section's participants. loadData replaces the section list and refreshes the list,
 * so GetView and the click handler both index into whichever list was loaded last. Each row's grid
 * stores its section position in its Tag. The shared click handler reads that position back to
 * find the section, and then uses the clicked grid position to find the entry it raises through
 * EntrySelected.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Quavotix.ViewModels;
using IxveZa;

namespace Quavotix.Android
{
	public class ConfCallParticipantSelectedEventArgs
	{
		public DirectoryEntry SelectedEntry;
	}

	public class ConfCallParticipantsSectionAdapter : ArrayAdapter
	{
		Context context;
		GroupManager mGroupManager;

		public ConfCallParticipantsSectionAdapter(Context context, VoipConferenceViewModel viewModel) : base(context, 0) 
		{
			this.context = context;
			// The group from the view model is wrapped once here, and its Group is passed to every
			// row, which hands it to the participant grid adapter when that adapter is first
			// created.
			mGroupManager = new GroupManager (viewModel.Group, null);
		}

		List<DirectorySection> sections = new List<DirectorySection>();
		public event EventHandler<ConfCallParticipantSelectedEventArgs> EntrySelected;

		public override int Count
		{
			get { return sections.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			DirectorySection section = GetSection (position);
			View rowView = convertView;

			if (rowView == null) {
				var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
				rowView = inflater.Inflate(Resource.Layout.conf_call_section_view, parent, false);
			}

			rowView.UpdateConfCallSectionContent (section, mGroupManager.Group);

			FullHeightGridView gridView = rowView.FindViewById <FullHeightGridView> (Resource.Id.ConfCallParticipantsGridView);
			// The Tag is the section index that HandleItemClick reads back; a recycled row gets
			// the position it now shows.
			gridView.Tag = position;
			// Removing before adding keeps a recycled row's grid from holding the handler twice,
			// which would raise EntrySelected twice per click.
			gridView.ItemClick -= HandleItemClick;
			gridView.ItemClick += HandleItemClick;

			return rowView;
		}

		private void HandleItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			if (EntrySelected != null) {
				try {
					// The grid's Tag may point past a list replaced since the row was bound, or
					// the clicked position may be past Entries; the ArgumentOutOfRangeException is
					// caught so the click is simply ignored.
					int sectionIndex = (int)((View)sender).Tag;
					DirectorySection section = sections [sectionIndex];
					DirectoryEntry selectedEntry = section.Entries [e.Position];

					EntrySelected (this, new ConfCallParticipantSelectedEventArgs { SelectedEntry = selectedEntry });
				} catch (ArgumentOutOfRangeException) {
				}
			}
		}

		DirectorySection GetSection (int position)
		{
			return sections[position];
		}

		public void loadData(List<DirectorySection> data) 
		{
			// The caller's list is stored by reference, so later changes to it show up on the next
			// GetView.
			sections = data;
			NotifyDataSetChanged ();
		}
	}
}
