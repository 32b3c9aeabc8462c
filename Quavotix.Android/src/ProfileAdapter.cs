/*
 * Flattens the sections of a profile page view model into one list of ListView rows. loadData
 * walks the sections and adds a header row followed by that section's entries, or a single row for
 * a logout section, then asks for a redraw. GetItemViewType sorts each row into one of four kinds,
 * and GetView builds or reuses a view of that kind and binds the row to it. A remove request from
 * an entry view takes the entry out of its section and rebuilds every row.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Widget;
using Android.Views;
using System.Linq;
using Android.Views.InputMethods;
using Android.App;
using Quavotix.ViewModels;
using Android.Content;

namespace Quavotix.Android
{
	public class ProfileAdapter : BaseAdapter<ProfilePageSectionEntry>
	{
		/// <summary>
		/// Public so callers can read rows by position; loadData replaces the whole list instead of
		/// editing it in place.
		/// </summary>
		public List<ProfilePageSectionEntry> items;

		private Activity   context;
		/// <summary>
		/// These values are the case labels in GetView and must stay below ViewTypeCount, because
		/// ListView uses them to pick recycled rows.
		/// </summary>
		private const int TYPE_PROFILE_ENTRY  = 0;
		private const int TYPE_LOGOUT         = 1;
		private const int TYPE_SECTION_HEADER = 2;
		private const int TYPE_ADD = 3;

		private ProfilePageViewModel mViewModel;

		public ProfileAdapter (Activity context, ProfilePageViewModel viewModel)
		{
			this.context = context;
			this.items   = new List<ProfilePageSectionEntry> ();
			this.mViewModel = viewModel;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override ProfilePageSectionEntry this [int position]
		{
			get { return items [position]; }
		}

		public override int Count
		{
			get { return items.Count; }
		}

		/// <summary>
		/// The three special row kinds are tested before the catch-all, so any other non-null entry
		/// counts as a plain profile entry; a null row throws.
		/// </summary>
		public override int GetItemViewType (int position)
		{
			ProfilePageSectionEntry item = items [position];

			if (item is ProfilePageSectionLogoutEntry) {
				return TYPE_LOGOUT;
			} else if (item is ProfilePageSectionHeaderEntry) {
				return TYPE_SECTION_HEADER;
			} else if (item is ProfilePageSectionAddEntry) {
				return TYPE_ADD;
			} else if (item != null) {
				return TYPE_PROFILE_ENTRY;
			}

			throw new Exception ("Not supported entry in ProfileAdapter " + item);
		}

		/// <summary>
		/// Adding a fifth row kind means raising this to five and adding a case to both switches in
		/// GetView.
		/// </summary>
		public override int ViewTypeCount 
		{
			get { return 4; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			ProfilePageSectionEntry entry    = items [position];
			View                       rowView = convertView;
			int entryViewType = GetItemViewType (position);

			// A recycled convertView already matches entryViewType because ListView recycles by
			// view type, so only a new view needs choosing by kind.
			if (rowView == null)
			{
				switch (entryViewType) {
				case TYPE_PROFILE_ENTRY: rowView = new ProfileEntryView (context); break;
				case TYPE_LOGOUT: rowView = context.LayoutInflater.Inflate (Resource.Layout.ProfilePageLogoutEntryLayout, null); break;
				case TYPE_SECTION_HEADER: rowView = context.LayoutInflater.Inflate (Resource.Layout.ProfilePageSectionHeaderLayout, null); break;
				case TYPE_ADD: rowView = context.LayoutInflater.Inflate (Resource.Layout.ProfilePageAddEntryLayout, null); break;
				}
			}

			switch (entryViewType) {
			// The handler is removed before it is added so that a view rebound many times still
			// raises one removal per click.
			case TYPE_PROFILE_ENTRY: 
				((ProfileEntryView)rowView).RenderEntry (entry); 
				((ProfileEntryView) rowView).RemoveEntry -= HandleRemoveEntry; 
				((ProfileEntryView) rowView).RemoveEntry += HandleRemoveEntry; 
				break;
			case TYPE_LOGOUT: ViewHelper.UpdateProfilePageSectionLogoutEntry (rowView, entry as ProfilePageSectionLogoutEntry); break;
			case TYPE_SECTION_HEADER: ViewHelper.UpdateProfilePageSectionHeaderEntry (rowView, entry as ProfilePageSectionHeaderEntry); break;
			case TYPE_ADD: ViewHelper.UpdateProfilePageSectionAddEntry (rowView, entry as ProfilePageSectionAddEntry); break;
			default: throw new Exception ("Not supported entry in ProfileAdapter " + entry);
			}

			return rowView;
		}

		/// <summary>
		/// Removes the entry from the first section whose Entries contains it, then rebuilds all
		/// rows; if no section holds it, nothing changes.
		/// </summary>
		private void HandleRemoveEntry (object sender, EventArgs e)
		{
			ProfilePageSectionEntry entry = ((ProfileEntryView)sender).Entry;
			foreach(ProfilePageSection section in mViewModel.Sections)
			{
				if (section.Entries.Contains(entry))
				{
					section.RemoveEntry(entry);
					loadData();
					break;
				}
			}
		}

		public void loadData()
		{
			List<ProfilePageSection> sections = mViewModel.Sections;
			List<ProfilePageSectionEntry> newItems = new List<ProfilePageSectionEntry>();

			//add section (including entries)
			foreach(ProfilePageSection section in sections)
			{
				// A logout section becomes one logout row, and its own entries are not listed.
				if (section.Type == ProfilePageSectionType.Logout)
				{
					newItems.Add(new ProfilePageSectionLogoutEntry());
				}
				else 
				{
					newItems.Add(new ProfilePageSectionHeaderEntry(section));
					
					//add entries
					foreach(ProfilePageSectionEntry entry in section.Entries)
					{
						newItems.Add(entry);
					}
				}
			}

			// Header and logout rows are new objects on every call.
			items = newItems;
			NotifyDataSetChanged ();
		}


	}
}
