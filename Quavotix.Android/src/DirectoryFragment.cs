/*
 * Shows the company directory in a list and turns taps on its rows and row buttons into calls,
 * chats, profile edits or group screens. OnCreate builds a DirectoryViewModel and subscribes to
 * directory and presence service events, each of which restarts the model's population.
 * OnCreateView wires the ListView, the DirectoryAdapter and ModelPopulated, so populated sections
 * are pushed into the adapter. The call button runs through a context menu: the employee is
 * stored, the list view is registered and the menu opened, then the chosen item places a mobile
 * call or dials the office number. mButtonClicked blocks a second button action until that flow
 * ends or the fragment resumes.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using IxveZa;
using Quavotix.ViewModels;
using System.Linq;
using Android.Graphics;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace Quavotix.Android
{
	public class DirectoryFragment : Fragment
	{

		/// <summary>
		/// Created in OnCreate; its Sections feed the adapter whenever ModelPopulated fires.
		/// </summary>
		DirectoryViewModel mDirectoryModel;
		
		DirectoryAdapter adap;
		/// <summary>
		/// The signed-in user, read once in OnCreate; a row with this Id opens the profile editor
		/// instead of starting a call.
		/// </summary>
		ClEmployee me;
		ListView lv;
		/// <summary>
		/// Set when a call or chat button starts its flow, and further button presses are ignored
		/// while it is true. It is cleared in OnResume and when the call menu closes or an item is
		/// chosen.
		/// </summary>
		bool mButtonClicked;

		/// <summary>
		/// Employee whose call button opened the context menu; it is read while building and
		/// handling the menu, then reset to null.
		/// </summary>
		private ClEmployee mEmployeeForContextMenu;

		public DirectoryFragment ()
		{
		}

		public override void OnCreate (Bundle savedInstanceState)
		{
			base.OnCreate (savedInstanceState);

			mButtonClicked = false;

			mDirectoryModel = new DirectoryViewModel (AppServices.DirectoryService, AppServices.PresenceService, true, true, false, true);
			me = mDirectoryModel.GetSelf ();

			// Unsubscribed in OnDestroy, so a destroyed fragment stops repopulating its model.
			AppServices.DirectoryService.DataRefresh += HandleDirectoryChanged;

			// Employee and group edits repopulate the model through the same handler as a full
			// data refresh.
			AppServices.DirectoryService.AfterEmployeeUpdate += HandleDirectoryChanged;
			AppServices.DirectoryService.AfterGroupUpdate += HandleDirectoryChanged;

			AppServices.PresenceService.EmployeeUpdate += HandlePresenceUpdate;
		}

		void HandleDirectoryChanged (object sender, EventArgs e)
		{
			mDirectoryModel.StartPopulateModel();
		}

		void HandlePresenceUpdate (object sender, EmployeeUpdateEventArgs e)
		{
			// lv is only set in OnCreateView, so presence events that arrive before the view
			// exists do not start a population.
			if (lv != null) {
				mDirectoryModel.StartPopulateModel();
			}
		}

		public override void OnDestroy ()
		{
			AppServices.DirectoryService.DataRefresh -= HandleDirectoryChanged;
			AppServices.DirectoryService.AfterEmployeeUpdate -= HandleDirectoryChanged;
			AppServices.DirectoryService.AfterGroupUpdate -= HandleDirectoryChanged;
			AppServices.PresenceService.EmployeeUpdate -= HandlePresenceUpdate;
			base.OnDestroy ();
		}

		void UpdateRowInList (ClEmployee employee)
		{
			var first = lv.FirstVisiblePosition;
			var last = lv.LastVisiblePosition;
			for (int i = first; i <= last; i++) {
				DirectoryEntry dir = adap.items [i];
				if (dir.EntryType == DirectoryEntryType.Employee && (dir as EmployeeDirectoryEntry).Employee.Id == employee.Id) {
					var view = lv.GetChildAt (i - first);
					var index = i;
					Activity.RunOnUiThread (() => {
						adap.GetView (index, view, lv);
					});
				}

			}
		}

		#region Context Menu For Call Button

		/// <summary>
		/// Resets the same state as OnContextItemSelected, so a menu dismissed without a choice
		/// also frees the call button and unregisters the list view from this menu.
		/// </summary>
		public void OnContextMenuClosed (IMenu menu)
		{
			UnregisterForContextMenu (lv);
			mButtonClicked = false;
			mEmployeeForContextMenu = null;
		}

		public override void OnCreateContextMenu (IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu (menu, v, menuInfo);

			var inflater = Activity.MenuInflater;
			// The menu is rebuilt from the resource each time it opens, then adjusted for the
			// stored employee.
			inflater.Inflate (Resource.Menu.CallButtonContextMenu, menu);
			menu.SetHeaderTitle (Resources.GetString(Resource.String.dial_number_title));

			if (mEmployeeForContextMenu != null)
			{
				var itemOffice = menu.FindItem (Resource.Id.itemCallOffice);
				// The office item is hidden when the cleaned and formatted number is empty;
				// otherwise the formatted number becomes its title.
				var officeNumber = mEmployeeForContextMenu.PhoneNumber.GetCleanPhoneNumber ().GetPrettyPhoneNumber ();
				if (string.IsNullOrEmpty (officeNumber)) {
					itemOffice.SetVisible(false);
				} else {
					itemOffice.SetVisible(true);
					itemOffice.SetTitle (officeNumber);
				}

				var itemMobile = menu.FindItem (Resource.Id.itemCallMobile);
				// SMS-only users get no mobile-call option.
				if (mEmployeeForContextMenu.IsSmsOnlyUser())
				{
					itemMobile.SetVisible(false);
				} else
				{
					itemMobile.SetVisible(true);
				}
			}
		}

		public override bool OnContextItemSelected (IMenuItem item)
		{
			// The list view is unregistered first, so a later long press on it does not bring this
			// call menu back.
			UnregisterForContextMenu (lv);
			// The mobile item starts an in-app peer call. Any other item places a phone call to
			// the office number with ACTION_CALL, and nothing happens if no dial URL can be built.
			if (item.ItemId == Resource.Id.itemCallMobile)
			{
                (Activity as BaseActivity).StartPeerToPeerConfCall(mEmployeeForContextMenu, false);
			} else
			{
				var url = mEmployeeForContextMenu.PhoneNumber.GetCleanPhoneNumber ().GetDialPhoneUrl ();
				if (!string.IsNullOrEmpty (url)) {
					var intent = new Intent (Intent.ActionCall);
					intent.SetData (global::Android.Net.Uri.Parse (url));
					StartActivity (intent);
				}
			}

			mButtonClicked = false;
			mEmployeeForContextMenu = null;
			return true;
		}

		#endregion

		private void HandleCallEmployee (object sender, EmployeeEventArgs e)
		{
			// A press while another button flow is in progress is dropped, so a double tap opens
			// only one menu.
			if (mButtonClicked)
				return;

			mButtonClicked = true;
			
			// Create the context menu so we can display it when the OpenContextMenu is executed on the activity
			mEmployeeForContextMenu = e.Employee;
			RegisterForContextMenu (lv);
			Activity.OpenContextMenu (lv);
		}

		private void HandleChatWithEmployee (object sender, EmployeeEventArgs e)
		{
			if (mButtonClicked)
				return;

			// The flag stays set after the chat starts; OnResume clears it when the user comes
			// back.
			mButtonClicked = true;
			
			if (e.Employee != null) {
				// The chosen employee reaches ChatActivity through the IntentEx object exchange,
				// not as serialized extras.
				var intent = new Intent (Activity, typeof(ChatActivity));
				var extra = new ChatActivity.ChatActivityArgs () { 
					Participants = new List<ClEmployee> () {
						e.Employee
					}
				};
				intent.SetObject (extra);
				StartActivity (intent);
			}
		}

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = (LinearLayout)inflater.Inflate (Resource.Layout.DirectoryLayout, container, false);

			// The list view and adapter are built only when either is missing. The adapter's call
			// and chat button events and the item click are hooked up at that point.
			if (lv == null || adap == null) {
				lv = view.FindViewById<ListView> (Resource.Id.mainListView);
				lv.ItemsCanFocus = true;
				adap = new DirectoryAdapter (Activity);
				adap.CallButtonClicked += HandleCallEmployee;
				adap.ChatButtonClicked += HandleChatWithEmployee;
				lv.Adapter = adap;
				lv.ItemClick += OnListItemClicked;
			}

			// Setup the model
			mDirectoryModel.ModelPopulated += HandleModelPopulated;
			// Results arrive through HandleModelPopulated.
			mDirectoryModel.StartPopulateModel ();

			return view;
		}

		public override void OnResume ()
		{
			base.OnResume ();

			mButtonClicked = false;
			// Records a directory screen view each time the fragment resumes.
			AppServices.TrackingService.View ("directory");

			// Repopulates on every resume, so the list reflects changes made while the fragment
			// was hidden.
			if (mDirectoryModel != null) {
				mDirectoryModel.StartPopulateModel ();
			}
		}

		private void HandleModelPopulated (object sender, EventArgs e)
		{
			// Sections are copied into a new list before being handed to the adapter. A null
			// result leaves the current rows unchanged.
			if (mDirectoryModel.Sections != null) {
				adap.loadData (mDirectoryModel.Sections.ToList ());
			}
		}

		private void OnListItemClicked (object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position indexes the adapter's items directly, so it matches the row that was
			// drawn.
			DirectoryEntry de = adap.items [e.Position];
			
			HandleItemClicked (de);
		}

		public void HandleItemClicked (DirectoryEntry entry)
		{
			// Dispatch by entry type; types not listed here are ignored.
			if (entry.EntryType == DirectoryEntryType.Employee) {
				ClEmployee itemEmployee = (entry as EmployeeDirectoryEntry).Employee;
				// Tapping your own row opens the profile editor. Any other employee starts the
				// same peer call as the mobile item of the call menu.
				if (itemEmployee.Id != me.Id) {
					(Activity as BaseActivity).StartPeerToPeerConfCall (itemEmployee, false);
				} else {
					Activity.StartActivity (typeof(EditProfileActivity));
				}
			} else if (entry.EntryType == DirectoryEntryType.Group) {
                GroupManager groupToMessage = new GroupManager((entry as GroupDirectoryEntry).Group, null);
                ClEmployee self = AppServices.DirectoryService.GetSelf();
				// Members go straight to the group's conversation. Non-members get GroupActivity
				// in default mode, launched for a result with the GroupActivityAdded code.
				if (groupToMessage.IsMember(self)) {
                    GroupConversation groupConversation = AppServices.InboxService.CreateGroupConversation(groupToMessage.Group);
					var intent = new Intent (Activity, typeof(ChatActivity));
					var extra = new ChatActivity.ChatActivityArgs () { 
						Conversation = groupConversation
					};
					intent.SetObject (extra);
					StartActivity (intent);
				} else {
                    var intent = new Intent(Activity, typeof(GroupActivity));
					var extra = new GroupActivity.GroupActivityArgs () { 
                        GroupManager = groupToMessage,
						Mode = GroupActivity.GroupActivityMode.Default
					};
					intent.SetObject (extra);
					Activity.StartActivityForResult (intent, (int)GroupActivity.ResultCode.GroupActivityAdded);
				}
			} else if (entry.EntryType == DirectoryEntryType.TutorialInvite) {
                (Activity as MainActivity).HandleInviteButtonClick(null, null);
            } else if (entry.EntryType == DirectoryEntryType.TutorialContactsCreateRoom
            		   || entry.EntryType == DirectoryEntryType.TutorialCreateRoom)
            {
                (Activity as MainActivity).HandleCreateRoomButtonClick(null, null);
            }
		}

	}

}
