using Android.App;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Views;
using Android.Content;
using System.Collections.Generic;
using System;
using IxveZa;
using Quavotix.ViewModels;
using Android.Support.V4.App;

namespace Quavotix.Android
{
	/// <summary>
	/// The keyboard stays hidden on open so the search field does not grab input straight away.
	/// </summary>
	[Activity (Label = "DirectoryActivity", WindowSoftInputMode=SoftInput.StateAlwaysHidden)]			
	public class DirectoryActivity : BaseActivity, SearchView.IOnQueryTextListener
	{
		private DirectoryFragment mDirectoryFragment;

		private SearchViewModel mSearchViewModel;
		private SearchView mSearchView;
		private DirectoryAdapter mSearchResultAdapter;
		private ListView mSearchList;
		/// <summary>
		/// Starts empty to match the empty search field, so an initial empty change event is
		/// ignored.
		/// </summary>
		private string mSearchCurrentQuery = "";

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			SetContentView (Resource.Layout.DirectoryLayout);
			SetupHeader("Directory", false, true);

            CreateDirectoryFragment();
			SetupSearch();
        }

        private void CreateDirectoryFragment()
        {
            mDirectoryFragment = new DirectoryFragment();
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.DirectoryContent, mDirectoryFragment).Commit();
        }

		private void SetupSearch()
		{
			mSearchViewModel = new SearchViewModel (IxveZa.AppServices.DirectoryService, true, true);

			mSearchView = FindViewById<SearchView> (Resource.Id.DirectorySearch);
			//to not expand search view per default
			mSearchView.SetIconifiedByDefault (false);
			mSearchView.SetOnQueryTextListener (this);

			mSearchList = FindViewById<ListView> (Resource.Id.DirectorySearchResultList);
			//To let it appear infront of the directory list
			mSearchList.BringToFront();

			mSearchResultAdapter = new DirectoryAdapter (this);

			mSearchList.Adapter = mSearchResultAdapter;
			mSearchList.ItemClick += OnSearchListItemClicked;

			mSearchView.ClearFocus();

			mSearchView.SetQueryHint ("Search Contacts/Rooms");
			ViewHelper.UpdateSearchViewStyle (mSearchView, true);
		}

		void OnSearchListItemClicked (object sender, AdapterView.ItemClickEventArgs e) 
		{
			// Positions index straight into the adapter's current items, so the list must not
			// change between tap and lookup.
			DirectoryEntry entry = mSearchResultAdapter.items [e.Position];

		    mDirectoryFragment.HandleItemClicked(entry);
            

			// Clearing the query triggers OnQueryTextChange with an empty string, which hides the
			// result list.
			mSearchView.SetQuery ("", false);
			mSearchView.ClearFocus ();
			ClearSearch ();
		}

		private void ClearSearch()
		{
			HideSearchList ();
		}

		private void HideSearchList()
		{
			mSearchList.Visibility = ViewStates.Invisible;
		}

		public override void OnContextMenuClosed (IMenu menu)
		{
			base.OnContextMenuClosed (menu);

            mDirectoryFragment.OnContextMenuClosed(menu);
		}

		#region IOnQueryTextListener implementation

		public bool OnQueryTextChange (string newQuery)
		{
			//when restoring layout after rotatation we get a new text change event although the query didn't change
			//so we ignore this situation
			if (newQuery.Equals (mSearchCurrentQuery))
			{
				return true;
			}
			mSearchCurrentQuery = newQuery;

			if (string.IsNullOrWhiteSpace (newQuery))
			{
				ClearSearch ();
			} 
			else
			{
				mSearchList.Visibility = ViewStates.Visible;

				// Results are applied on the main thread because they update the adapter. A
				// faulted search leaves the previous results on screen, and results for a query
				// that is no longer the current one are dropped.
				mSearchViewModel.StartSearch (mSearchCurrentQuery, false).ContinueWith (t => 
				{
					if (!t.IsFaulted && newQuery == mSearchCurrentQuery)
					{
						mSearchResultAdapter.loadData (t.Result);
					}
				}, AppServices.MainThreadScheduler);
			}
			return true;
		}

		public bool OnQueryTextSubmit (string newQuery)
		{
			if (mSearchResultAdapter.items.Count > 0)
			{
				// Submitting acts as a tap on the first result, position 0.
				OnSearchListItemClicked (this, new AdapterView.ItemClickEventArgs(null, null, 0, 0));
			}

			return true;
		}

		#endregion
	}
}
