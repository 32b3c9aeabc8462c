using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using IxveZa;

namespace Quavotix.Android
{
	/// <summary>
	/// A room's members, with Join for outsiders and Leave for members who may leave; an owner
	/// also renames the room and picks its members. The result tells the caller what happened.
	/// </summary>
	[Activity (Label = "GroupActivity")]
	public class GroupActivity : BaseActivity
	{
		public enum GroupActivityMode
		{
			Default
		}

		public enum ResultCode
		{
			/// <summary>
			/// The value is REQUEST_GROUP_JOIN.
			/// </summary>
			GroupActivityAdded = REQUEST_GROUP_JOIN
		}

		public class GroupActivityArgs
		{
			public GroupManager GroupManager;
			public GroupActivityMode Mode = GroupActivityMode.Default;
		}

		public class GroupActivityResult
		{
			public bool Left;
			public bool Joined;
			public ClGroup Group;
		}

		GroupManager mGroupManager;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			RequestWindowFeature (WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.group);

			// The caller must have put GroupActivityArgs on the intent with SetObject.
			var args = Intent.GetObject<GroupActivityArgs> ();
			mGroupManager = args.GroupManager;
			var self = AppServices.DirectoryService.GetSelf ();

			SetupHeader (mGroupManager.Group.GetDisplayName ());

			var list = FindViewById<ListView> (Resource.Id.groupMemberList);
			list.Adapter = new GroupMemberAdapter (this, mGroupManager);

			var joinButton = FindViewById<Button> (Resource.Id.groupJoinButton);
			// Join shows only for non-members. Leave shows only for members allowed to leave, so
			// both can be hidden.
			joinButton.Visibility = mGroupManager.IsMember (self) ? ViewStates.Gone : ViewStates.Visible;
			// On success each button closes the screen with a result saying what changed.
			joinButton.Click += (sender, e) => UpdateMembership (mGroupManager.JoinAsync, new GroupActivityResult { Joined = true, Group = mGroupManager.Group });

			var leaveButton = FindViewById<Button> (Resource.Id.groupLeaveButton);
			leaveButton.Visibility = mGroupManager.IsMember (self) && mGroupManager.CanLeaveGroup (self) ? ViewStates.Visible : ViewStates.Gone;
			leaveButton.Click += (sender, e) => UpdateMembership (mGroupManager.LeaveAsync, new GroupActivityResult { Left = true, Group = mGroupManager.Group });

			var nameEdit = FindViewById<EditText> (Resource.Id.groupNameEditText);
			var saveButton = FindViewById<Button> (Resource.Id.groupSaveButton);
			var membersButton = FindViewById<Button> (Resource.Id.groupMembersButton);
			nameEdit.Text = mGroupManager.Group.Name;
			// The name field, Save and Members are all shown only with the Edit permission.
			nameEdit.Visibility = saveButton.Visibility = membersButton.Visibility = mGroupManager.HasPermission (GroupPermissions.Edit) ? ViewStates.Visible : ViewStates.Gone;
			saveButton.Click += (sender, e) => {
				// The group object takes the new name before the request runs, whatever the
				// outcome.
				mGroupManager.Group.Name = nameEdit.Text;
				UpdateMembership (mGroupManager.SaveGroupAttributesAsync, new GroupActivityResult { Group = mGroupManager.Group });
			};
			membersButton.Click += (sender, e) => {
				var intent = new Intent (this, typeof(ContactPickerActivity));
				intent.SetObject (new ContactPickerActivity.ContactPickerActivityArgs {
					ExcludeList = new List<ClEmployee> { self },
					PreSelectedList = mGroupManager.Members.Where (m => !m.IsSelf ()).ToList (),
					CanChangePreselected = true,
					PickerTitle = "Select Members",
					DoneButtonText = "Save",
					TrackingViewName = "group_picker"
				});
				// The picker's result comes back to OnActivityResult under
				// REQUEST_PICKER_CREATE_ROOM.
				StartActivityForResult (intent, REQUEST_PICKER_CREATE_ROOM);
			};
		}

		/// <summary>
		/// The picked people become the room's members.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// A cancelled picker changes nothing.
			if (requestCode == REQUEST_PICKER_CREATE_ROOM && resultCode == Result.Ok) {
				var picked = data.GetObject<ContactPickerActivity.ContactPickerActivityResult> ();
				UpdateMembership (() => mGroupManager.AddAndCreateORSaveGroupMembers (picked.SelectedEmployees), new GroupActivityResult { Group = mGroupManager.Group });
			}
		}

		/// <summary>
		/// Runs the request and hands the result back once it succeeded; a failure shows a toast
		/// and keeps the screen open.
		/// </summary>
		async void UpdateMembership (Func<System.Threading.Tasks.Task> request, GroupActivityResult result)
		{
			// The prompt is dismissed on both the success and the failure path.
			ShowDialogPrompt ("Please wait...");
			try {
				// Exceptions from the request are caught here, because an async void method has no
				// caller to pass them to.
				await request ();
				DismissDialogPrompt ();
				// The result is set and the screen finished only after the request succeeded.
				var intent = new Intent ();
				intent.SetObject (result);
				SetResult (Result.Ok, intent);
				Finish ();
			} catch (Exception ex) {
				DismissDialogPrompt ();
				Toast.MakeText (this, "Unable to update the room: " + ex.Message, ToastLength.Long).Show ();
			}
		}

		/// <summary>
		/// The members, owners first.
		/// </summary>
		class GroupMemberAdapter : BaseAdapter<ClEmployee>
		{
			Activity context;
			GroupManager groupManager;
			List<ClEmployee> members;

			public GroupMemberAdapter (Activity context, GroupManager groupManager)
			{
				this.context = context;
				this.groupManager = groupManager;
				// The members are read once. OrderBy is stable, so owners, and then the rest, keep
				// their relative order.
				members = groupManager.Members.OrderBy (m => groupManager.Owners.Contains (m) ? 0 : 1).ToList ();
			}

			public override long GetItemId (int position)
			{
				return position;
			}

			public override ClEmployee this [int position] {
				get { return members [position]; }
			}

			public override int Count {
				get { return members.Count; }
			}

			public override View GetView (int position, View convertView, ViewGroup parent)
			{
				var view = convertView ?? context.LayoutInflater.Inflate (Resource.Layout.group_member_content, null);
				view.UpdateGroupMemberContent (members [position], groupManager);
				return view;
			}
		}
	}
}
