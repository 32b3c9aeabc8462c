/*
 * Shows one section of a GroupPickerViewModel as a selectable list. Whenever the model is
 * repopulated or its selection changes, that section's entries are reloaded into a PickerAdapter.
 * Taps toggle an entry's selection in the model. With selectOnlyOneContact set, the adapter hides
 * its radio buttons.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Quavotix.ViewModels;
using IxveZa;
using System;

namespace Quavotix.Android
{

	public class PickerFragment : ListFragment
	{

		GroupPickerViewModel ViewModel;
		GroupPickerSectionType SectionType;

		PickerAdapter adap;
		bool SelectOnlyOneContact;

		public PickerFragment (GroupPickerViewModel viewModel, GroupPickerSectionType sectionType, bool selectOnlyOneContact)
		{
			ViewModel = viewModel;
			SectionType = sectionType;
			SelectOnlyOneContact = selectOnlyOneContact;
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var list = (LinearLayout)inflater.Inflate (Resource.Layout.PickerListLayout, container, false);

			list.SetBackgroundColor (global::Android.Graphics.Color.White);

			// The adapter survives view re-creation, so it is built once and keeps its
			// ShowRadioButton setting.
			if (adap == null) {
				adap = new PickerAdapter (Activity, ViewModel);
				if (SelectOnlyOneContact) {
					adap.ShowRadioButton = false;
				}
				ListAdapter = adap;
			}

			ViewModel.ModelPopulated += HandleModelPopulated;
			ViewModel.SelectStateChanged += HandleModelPopulated;

			// First load comes from whatever the model already holds; later loads come from its
			// events.
			HandleModelPopulated (null, null);

			return list;
		}

		public override void OnListItemClick (ListView l, View v, int position, long id)
		{
			// The entry is read from the model's section rather than the adapter. Both share the
			// same order because the adapter is loaded from that section.
			PickerDirectoryEntry entry = ViewModel.AllSections [SectionType].Entries [position] as PickerDirectoryEntry;
			if (entry.Selected) {
				ViewModel.RemoveSelected (entry);
			} else {
				ViewModel.AddSelected (entry);
			}
		}

		private void HandleModelPopulated (object sender, EventArgs e)
		{
			// A section missing from the model shows as an empty list.
			if (ViewModel.AllSections.ContainsKey (SectionType)) {
				adap.loadData (ViewModel.AllSections [SectionType].Entries.Select (entry => entry as PickerDirectoryEntry).ToList ());
			} else {
				adap.loadData (new List<PickerDirectoryEntry> ());
			}
		}
	}

}
