/*
 * Runs a contact picker screen that returns the chosen employees and groups to its caller, or
 * finishes at once when the launching intent carries no arguments. OnCreate reads the arguments,
 * builds one GroupPickerViewModel and starts populating it. When population completes, exclusions
 * and preselections are applied and the tabs are built, each tab backed by a fragment from
 * InvitePickerPageAdapter over the same view model. Search results, token taps and fragment picks
 * all go through that view model, whose selection events drive the Done button and the token
 * strip. In single-pick mode the first added selection ends the activity; otherwise Done does.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Quavotix.ViewModels;
using System.Linq;
using IxveZa;
using Android.App;
using Android.Content.PM;
using Android.Content;
using Android.Content.Res;
using Android.Provider;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V4.App;
using Android.Graphics.Drawables;
using SlidingMenuSharp;
using Android.Text;

namespace Quavotix.Android
{
	[Activity (Label = "InvitePickerActivity", ScreenOrientation = ScreenOrientation.Portrait)]			
	[IntentFilter (new [] { Intent.ActionSearch })]
	[MetaData ("android.app.searchable", Resource = "@xml/searchable")]
	public class ContactPickerActivity : BaseActivity, SearchView.IOnQueryTextListener, SearchView.IOnCloseListener, View.IOnFocusChangeListener
	{

		// Caller-supplied options, read from the launching intent; ExcludeList and PreSelectedList
		// are applied only after the view model has populated.
		public class ContactPickerActivityArgs {
			public List<ClEmployee> ExcludeList = null;
			public List<ClEmployee> PreSelectedList = null;
			public bool CanChangePreselected;

            public bool PickOnlyOneContact = false;
            public bool ShowGroups;

			public String TrackingViewName = "default_picker";

			public String PickerTitle = null;

            public String DoneButtonText = null;

		}

		/// <summary>
		/// Returns both employees and groups
		/// </summary>
		public class ContactPickerActivityResult {
			public List<ClEmployee> SelectedEmployees;
			public List<ClGroup> SelectedGroups;
		}

		InvitePickerPageAdapter mInvitePickerPageAdapter;
		ViewPager mViewPager;
        TabHostExt mTabHost;

		// Stays null only if the intent carried no arguments, in which case OnCreate finishes
		// before any handler that reads it is wired.
		ContactPickerActivityArgs mArgs = null;

		GroupPickerViewModel ViewModel;

		SearchView mSearchView;
		RelativeLayout mSearchDimmingView;
		ListView mSearchList;
		PickerAdapter mSearchListAdapter;

		// The last query text handled, used to ignore repeated callbacks and to drop search
		// results that arrive after the text has changed.
		String mSearchCurrentQuery = "";

		TokenizerScrollView mTokenizerScrollView;
		Button mDoneButton;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			RequestWindowFeature (WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.Contacts_Activity);


            // Without arguments the screen cannot be set up, so it closes without setting a
            // result.
            mArgs = this.Intent.GetObject<ContactPickerActivityArgs>();

            if (mArgs == null) {
                Finish();
                return;
            }

            String headerText = "";
            if (string.IsNullOrEmpty(mArgs.PickerTitle))
                headerText = "Choose Contacts";
            else
                headerText = mArgs.PickerTitle;

            this.SetupHeader(headerText, false, true);
				
            // Handlers are attached only when the model is created here, so they are never
            // subscribed twice.
            if (ViewModel == null)
            {
                ViewModel = new GroupPickerViewModel(IxveZa.AppServices.DirectoryService, IxveZa.AppServices.DeviceContactService, IxveZa.AppServices.InboxService,
                    true, false, false, true, true, false, true, mArgs.ShowGroups, true);

                ViewModel.ModelPopulated += HandleModelPopulated;
                ViewModel.SelectStateChanged += HandleSelectStateChanged;
            }

            mTokenizerScrollView = FindViewById <TokenizerScrollView> (Resource.Id.tokenScrollView);
            if (mArgs.PickOnlyOneContact) {
                FindViewById<View> (Resource.Id.tokenScrollView_layout).Visibility = ViewStates.Gone;
            } else {
                // In single-pick mode the strip stays unbound, because the screen closes on the
                // first pick.
                mTokenizerScrollView.SetViewModel (ViewModel);                
            }
            if (ViewModel.GetSelected ().Count == 0) {
                FindViewById<View> (Resource.Id.tokenScrollView_layout).Visibility = ViewStates.Gone;
            }

			// The dimming layer and the result list are raised above the tab content so search
			// results overlay the pager.
			mSearchDimmingView = FindViewById<RelativeLayout> (Resource.Id.contact_search_dim_view); 
			mSearchDimmingView.Visibility = ViewStates.Invisible;
			mSearchDimmingView.BringToFront ();
            
			mSearchList = FindViewById<ListView> (Resource.Id.contact_search_list);
			mSearchListAdapter = new PickerAdapter (this.BaseContext, this.ViewModel);
			mSearchList.Adapter = mSearchListAdapter;
			// Starts the adapter with an empty list so submitting before any search finds no
			// items.
			mSearchListAdapter.loadData (new List<PickerDirectoryEntry>());
            mSearchListAdapter.ShowRadioButton = false;
			HideSearchList ();
			mSearchList.BringToFront ();

			mSearchView = FindViewById <SearchView> (Resource.Id.contact_search_query);
			mSearchView.SetIconifiedByDefault (false);
			mSearchView.SetOnQueryTextListener (this);
			mSearchView.SetOnCloseListener (this);
			mSearchView.SetOnQueryTextFocusChangeListener (this);
			mSearchView.ClearFocus ();
			mSearchView.SetQueryHint ("Search or Select Contact(s) Below");
			ViewHelper.UpdateSearchViewStyle (mSearchView, true);

			mSearchList.ItemClick += HandleSearchItemClick;


			mDoneButton = FindViewById<Button> (Resource.Id.contact_search_list_done_btn);
			mDoneButton.SetTypeface (TypefaceType.BoldCondensed);
			mDoneButton.TextSize = 22;
            if (!string.IsNullOrWhiteSpace(mArgs.DoneButtonText))
                mDoneButton.Text = mArgs.DoneButtonText;

            // Done stays hidden and disabled after these lines in both modes, and only
            // HandleSelectStateChanged shows it once something is selected.
            if (mArgs.PickOnlyOneContact) {
                mDoneButton.Visibility = ViewStates.Gone;
            } else { 
                mDoneButton.Click += HandleDoneClick;
            }
            mDoneButton.Enabled = false;
		    mDoneButton.Visibility = ViewStates.Gone;

			// Population completes through HandleModelPopulated, which builds the tabs, so the tab
			// host stays empty until then.
			ViewModel.StartPopulateModel ();	

			AppServices.TrackingService.View (mArgs.TrackingViewName);
        }

        private void HandleSelectStateChanged(object sender, SelectedChangedEventArgs e)
        {
            // Only additions close a single-pick screen. A removal falls through to the count
            // check below, which hides or shows Done and the strip.
            if (mArgs.PickOnlyOneContact && e.Added) {
                mDoneButton.Visibility = ViewStates.Visible;
                var result = new Intent();
                var employeeSelected = this.ViewModel.GetSelected<ClEmployee>();
                var groupsSelected = this.ViewModel.GetSelected<ClGroup>();
                result.SetObject<ContactPickerActivityResult>(new ContactPickerActivityResult() {
                    SelectedEmployees = employeeSelected,
                    SelectedGroups = groupsSelected
                });
                this.SetResult(Result.Ok, result);
                Finish();           
            } else {
                if (ViewModel.GetSelected().Count > 0)
                {
                    mDoneButton.Enabled = true;
                    mDoneButton.Visibility = ViewStates.Visible;
                    FindViewById<View> (Resource.Id.tokenScrollView_layout).Visibility = ViewStates.Visible;
                } else
                {
                    mDoneButton.Enabled = false;
                    mDoneButton.Visibility = ViewStates.Gone;
                    FindViewById<View> (Resource.Id.tokenScrollView_layout).Visibility = ViewStates.Gone;
                }
            }
        }

		// May run more than once. Exclusions and preselections are reapplied each time, while the
		// tab host is guarded so tabs and the pager are built only once.
		void HandleModelPopulated (object sender, EventArgs e)
		{
			if (this.mArgs.ExcludeList != null) {
				this.ViewModel.ExcludeEmployees (this.mArgs.ExcludeList);
			}

			if (this.mArgs.PreSelectedList != null) {
				// The flag tells the view model whether the caller's preselected contacts may be
				// changed by the user.
				this.ViewModel.SelectMultipleContacts (this.mArgs.PreSelectedList, this.mArgs.CanChangePreselected);
			}

			if (ViewModel.GetSelected().Count > 0) {
				mDoneButton.Enabled = true;
			}

		    // A tab and its entry in typeList are added together, so a tab's index equals its page
		    // index. With no suggestions: Company is 0 and Device is 1; with suggestions:
		    // Suggestions 0, Company 1, Device 2.
		    if (mTabHost == null) {
                mTabHost = FindViewById<TabHostExt> (Resource.Id.contactPickerTabHost);
                mTabHost.Setup ();

                var contactsTabSpec = mTabHost.NewTabSpec ("DEVICE_ALL").SetIndicator (GenerateTab ("Device")).SetContent (Resource.Id.realtabcontent);
                var companyTabSpec = mTabHost.NewTabSpec ("COMPANY").SetIndicator (GenerateTab ("Company")).SetContent (Resource.Id.realtabcontent);
                var inviteTabSpec = mTabHost.NewTabSpec ("SUGGESTIONS").SetIndicator (GenerateTab ("Suggestions")).SetContent (Resource.Id.realtabcontent);

                List<GroupPickerSectionType> typeList = new List<GroupPickerSectionType>();


                if (ViewModel.AllSections.ContainsKey (GroupPickerSectionType.Suggested) && ViewModel.AllSections [GroupPickerSectionType.Suggested].Entries.Count > 0) {
                    mTabHost.AddTab (inviteTabSpec);
                    typeList.Add (GroupPickerSectionType.Suggested);
                }
				
                mTabHost.AddTab (companyTabSpec);
                typeList.Add (GroupPickerSectionType.AllCompany);


                mTabHost.AddTab (contactsTabSpec);
                typeList.Add (GroupPickerSectionType.DeviceContacts);


                mInvitePickerPageAdapter = new InvitePickerPageAdapter (this.SupportFragmentManager, this.ViewModel, typeList.ToArray (), mArgs.PickOnlyOneContact);

                mViewPager = FindViewById<ViewPager> (Resource.Id.contactPickerViewpager); 
                mViewPager.Adapter = mInvitePickerPageAdapter;
                // The two handlers keep the tabs and the pager in step whichever one the user
                // moves.
                mTabHost.TabChanged += (object s, TabHost.TabChangeEventArgs ev) => {
                    this.mViewPager.CurrentItem = mTabHost.CurrentTab;
                };
                mViewPager.PageSelected += (object s, ViewPager.PageSelectedEventArgs ev) => {
                    this.mTabHost.CurrentTab = ev.Position;
                };
            }
		}

		View GenerateTab(String title)
		{
			var labelView = LayoutInflater.From (this.BaseContext).Inflate (Resource.Drawable.ContactPicker_Tab, null);
			labelView.FindViewById<TextView> (Resource.Id.label).Text = title;
			labelView.FindViewById<TextView> (Resource.Id.label).SetTypeface (TypefaceType.Regular);
			return labelView;
		}

		void HandleSearchItemClick (object sender, global::Android.Widget.AdapterView.ItemClickEventArgs e)
		{
			// The position maps straight into the adapter's items, so the list must not be
			// reloaded between display and tap.
			var entry = mSearchListAdapter.items[e.Position];
			ViewModel.AddSelected (entry);
			ClearSearch ();
		}
			

		//SearchView.IOnQueryTextListener
		public bool OnQueryTextChange (string newQuery)
		{
			// ClearSearch writes an empty query into the view, which re-enters here; matching the
			// stored text turns a repeat into a no-op.
			if (newQuery.Equals (mSearchCurrentQuery))
				return true;
			mSearchCurrentQuery = newQuery;
			// Blank or whitespace text closes the overlay and empties the results rather than
			// searching.
			if (string.IsNullOrWhiteSpace (newQuery)) {
				mSearchDimmingView.Visibility = ViewStates.Invisible;
				mSearchListAdapter.loadData (new List<PickerDirectoryEntry>());
				ClearSearch ();
			} else {
				// Results are applied on the main-thread scheduler because they change views, and
				// only while the text is still the one searched for.
				ViewModel.StartSearch (newQuery, true).ContinueWith (t => {
					if (!newQuery.Equals (mSearchCurrentQuery))
						return;
					var results =t.Result;
					mSearchDimmingView.Visibility = ViewStates.Visible;
					mSearchList.Visibility = ViewStates.Visible;
					mSearchListAdapter.loadData (results.Select(delegate(DirectoryEntry entry) {
						return entry as PickerDirectoryEntry;
					}).ToList());
				}, AppServices.MainThreadScheduler);
			}
			return true;
		}

		public bool OnQueryTextSubmit (string newQuery)
		{
			// Submitting picks the first search result, if there is any, as a tap on its row would.
			if (mSearchListAdapter.items.Count > 0) {
				var entry = mSearchListAdapter.items [0];
				ViewModel.AddSelected(entry);
			}
			ClearSearch ();
			return true;
		}


		//View.IOnFocusChangeListener
		public void OnFocusChange (View view, bool focused)
		{
		}

		// Empties the query text, drops focus so the keyboard can go, and hides the overlay list.
		void ClearSearch ()
		{
			mSearchView.SetQuery ("", false);
			mSearchView.ClearFocus ();
			HideSearchList ();
		}

		//SearchView.IOnCloseListener
		public bool OnClose ()
		{
			// Returning false lets the SearchView carry out its own close behavior.
			return false;
		}
		
		private void HideSearchList ()
		{
			// Invisible rather than Gone, so both views keep their layout place while hidden.
			mSearchDimmingView.Visibility = ViewStates.Invisible;
			mSearchList.Visibility = ViewStates.Invisible;
		}



		void HandleDoneClick (object sender, EventArgs e)
		{
			var result = new Intent();
			var employeeSelected = this.ViewModel.GetSelected<ClEmployee>();
			var groupsSelected = this.ViewModel.GetSelected<ClGroup>();
			result.SetObject<ContactPickerActivityResult>(new ContactPickerActivityResult() {
				SelectedEmployees = employeeSelected,
				SelectedGroups = groupsSelected
			});
			this.SetResult(Result.Ok, result);
			Finish();
		}
	}


	/// <summary>
	/// Supplies one picker fragment per tab, in the order of the section types it is given, all
	/// sharing the activity's view model and single-pick flag.
	/// </summary>
	public class InvitePickerPageAdapter : FragmentStatePagerAdapter
	{
		private Quavotix.ViewModels.GroupPickerViewModel ViewModel;

		private bool SelectOnlyOneContact = false;

		/// <summary>
		/// Caches each created fragment by page index, so a later request for the same page gets
		/// the same fragment instead of a new one.
		/// </summary>
		global::Android.Support.V4.App.Fragment[] FragArray;
        private GroupPickerSectionType[] TabTypes;

        public InvitePickerPageAdapter(global::Android.Support.V4.App.FragmentManager fm, GroupPickerViewModel viewModel, GroupPickerSectionType[] tabTypes, bool selectOnlyOneContact = false) :
			base(fm)
		{
			ViewModel = viewModel;
		    SelectOnlyOneContact = selectOnlyOneContact;
			FragArray = new global::Android.Support.V4.App.Fragment[tabTypes.Length];
            TabTypes = tabTypes;
		}

		public override global::Android.Support.V4.App.Fragment GetItem (int i)
		{

			// Created lazily the first time the pager asks for a page.
			if (this.FragArray [i] == null) {

                FragArray [i] = new PickerFragment (ViewModel, TabTypes[i], SelectOnlyOneContact);
			}
			return FragArray [i];
		}
			
		public override int Count {
			get {
				// The page count follows the section list, which HandleModelPopulated builds in
				// step with the tabs.
				return TabTypes.Length;
			}
		}
			
	}

}
