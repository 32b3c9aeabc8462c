/*
 * Builds a side menu fragment from SideMenuLayout with three tappable cells, each given fixed
 * text, font, color and size in code. The profile cell opens EditProfileActivity, the invite cell
 * opens a contact picker that leaves out confirmed employees, and the create room cell opens
 * CreateNewGroupActivity. The last two are started through the hosting activity with request codes
 * from BaseActivity, so their results reach that activity and not this fragment.
 */
using System;

using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using IxveZa;
using Quavotix.ViewModels;
using System.Linq;
using Android.Support.V4.App;

namespace Quavotix.Android
{
	[Activity (Label = "SideMenuActivity")]			
	public class SideMenuActivity : global::Android.Support.V4.App.Fragment
	{
		private RelativeLayout mView;
		private RelativeLayout mProfileCell;
		private RelativeLayout mInviteCell;
		private RelativeLayout mCreateRoomCell;

		public SideMenuActivity ()
		{
		}
		
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			mView = (RelativeLayout)inflater.Inflate (Resource.Layout.SideMenuLayout, container, false); 

			// Must follow the inflate, because every cell is looked up inside mView.
			SetupMenuButtons ();
			
			return mView;
		}

		private void SetupMenuButtons ()
		{
			mProfileCell = mView.FindViewById<RelativeLayout> (Resource.Id.SideMenuProfile);
			mProfileCell.Click += HandleProfileCellClick;
			TextView profileTextView = mProfileCell.FindViewById<TextView> (Resource.Id.SideMenuProfileName);
			profileTextView.SetTypeface (TypefaceType.Regular);
			profileTextView.SetTextColor (Resources.GetColor (Resource.Color.SideMenuItemTextColor));
			profileTextView.TextSize = 22;
			profileTextView.Text = "My Profile";

			ProfileImageView profileImageView = mProfileCell.FindViewById<ProfileImageView> (Resource.Id.SideMenuProfileImage);
			// Shows the current user's picture, taken from the directory service, in the profile
			// cell.
			profileImageView.UpdateEmployee (AppServices.DirectoryService.GetSelf(), true);


			mInviteCell = mView.FindViewById<RelativeLayout> (Resource.Id.SideMenuInvite);
			mInviteCell.Click += HandleInviteCellClick;
			TextView inviteTextView = mInviteCell.FindViewById<TextView> (Resource.Id.SideMenuInviteLabel);
			inviteTextView.SetTypeface (TypefaceType.Regular);
			inviteTextView.SetTextColor (Resources.GetColor (Resource.Color.SideMenuItemTextColor));
			inviteTextView.TextSize = 22;
			inviteTextView.Text = "Invite Coworkers";


			mCreateRoomCell = mView.FindViewById<RelativeLayout> (Resource.Id.SideMenuCreateRoom);
			mCreateRoomCell.Click += HandleCreateRoomClick;
			TextView roomTextView = mCreateRoomCell.FindViewById<TextView> (Resource.Id.SideMenuCreateRoomInvitedCount);
			roomTextView.SetTypeface (TypefaceType.Regular);
			roomTextView.SetTextColor (Resources.GetColor (Resource.Color.SideMenuItemTextColor));
			roomTextView.TextSize = 22;
			roomTextView.Text = "Create Room";
		}

		void HandleProfileCellClick (object sender, EventArgs e)
		{
			// Started without a request code, so no result comes back.
			Activity.StartActivity(typeof(EditProfileActivity));
		}

		void HandleInviteCellClick (object sender, EventArgs e)
		{
			var intent = new Intent (Activity, typeof (ContactPickerActivity));
		    // Only confirmed employees go into ExcludeList; the picker arguments travel inside the
		    // intent through IntentEx.SetObject.
		    var excludedContacts = AppServices.DirectoryService.GetAllEmployees().Where(emp => emp.IsConfirmed).ToList();
			IntentEx.SetObject (intent, new ContactPickerActivity.ContactPickerActivityArgs() { ExcludeList = excludedContacts, PickerTitle = "Invite Coworkers", DoneButtonText = "Invite", TrackingViewName="invite_picker_directory"});

			// The main screen's OnActivityResult sends the invites.
			Activity.StartActivityForResult (intent, BaseActivity.REQUEST_PICKER_INVITE_CONTACT);
		}

		void HandleCreateRoomClick (object sender, EventArgs e)
		{
			Intent createNewGroupIntent = new Intent (Activity, typeof(CreateNewGroupActivity));

			// REQUEST_CREATE_ROOM lets the hosting activity tell this result apart from the invite
			// picker's.
			Activity.StartActivityForResult(createNewGroupIntent, BaseActivity.REQUEST_CREATE_ROOM);
		}
	}
}
