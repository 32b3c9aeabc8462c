using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

using ClGroupType = IxveZa.ClGroupType;
using GroupManager = IxveZa.GroupManager;
using Android.Content.PM;
using Android.Views;
using IxveZa;

namespace Quavotix.Android
{
	//This activity creates a new public group from an entered name and the members picked in the contact picker
	[Activity (Label = "GroupNameEntryActivity", WindowSoftInputMode = SoftInput.StateVisible, ScreenOrientation = ScreenOrientation.Portrait)]			
	public class CreateNewGroupActivity : BaseActivity
	{
		string GroupName;
		List<ClEmployee> Members = null;


		/// <summary>
		/// Returned to the caller through the result intent so it can open the new conversation.
		/// </summary>
		public class CreateNewGroupActivityResult
		{
			public Conversation Conversation;
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			this.RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.GroupNameEntryLayout);

			var tvGroupTitle = FindViewById<TextView> (Resource.Id.tvGroupTitle);
			tvGroupTitle.SetTypeface (TypefaceType.Regular);
			tvGroupTitle.SetTextColor (this.Resources.GetColor (Resource.Color.GreytextColor));
			tvGroupTitle.TextSize = 12f;

			var btnCreateNetGroup = FindViewById<Button> (Resource.Id.btnCreateNetGroup);
			btnCreateNetGroup.SetTypeface (TypefaceType.BoldCondensed);

			btnCreateNetGroup.TextSize = 22f;
			btnCreateNetGroup.Click += delegate
			{
				var txtName = FindViewById<EditText>(Resource.Id.edtGroupTitle).Text;
				// An empty name shows a short centred message and leaves the screen open.
				if (string.IsNullOrEmpty(txtName))
				{
					var alert =  Toast.MakeText(this, "Please enter a room name to proceed.", ToastLength.Short);
					alert.SetGravity(GravityFlags.Center, 0, 0);
					alert.Show();
				}
				else
				{
					global::Android.Util.Log.Debug ("QUAVOTIX", "GroupNameEntryActivity new group title:" + txtName);

					GroupName = txtName;

					// Members set by an earlier picker result are reused, so a later press with a
					// new name skips the picker and creates straight away.
					if (this.Members == null)
					{
						// No members available, then show the member picker
						var contactPickerIntent = new Intent (this, typeof(ContactPickerActivity));
		   				// The current user is excluded from the picker because CreateGroup adds
		   				// them as owner separately.
		   				var exceptList = new List<ClEmployee> { AppServices.DirectoryService.GetSelf () };
						contactPickerIntent.SetObject (new ContactPickerActivity.ContactPickerActivityArgs() {
							ExcludeList = exceptList,
							PickerTitle = "Select Members",
							DoneButtonText = "Create",
							TrackingViewName = "group_picker"
						});
						// The request code must match the check in OnActivityResult, or the picker's
						// selection is ignored.
						this.StartActivityForResult (contactPickerIntent, REQUEST_PICKER_CREATE_ROOM);
					}
					else
					{
						// We already have the members list, so go ahead and create the group
						CreateGroup ();
					}
						
				}

			};

			// Initialize the Header
			SetupHeader("Create Public Room", false, true);
	
		}

		async void CreateGroup ()
		{
			var groupManager = new GroupManager (new ClGroup (ClGroupType.Global, false), null);
			groupManager.Group.Name = GroupName;

			// Add the Self as an owner of the group in local
			groupManager.Owners.Add(AppServices.DirectoryService.GetSelf());
			// Members must be non-null here; both callers reach this only after Members has been
			// assigned.
			groupManager.Members.AddRange(Members);

			ShowDialogPrompt (this.Resources.GetString (Resource.String.creatinggroup));

			try
			{
				
			// The success callback dismisses the prompt, builds the conversation and finishes;
			// only exceptions reaching this await are caught below, and async void means any
			// failure after that point is not reported to a caller.
			await groupManager.AddAndCreateORSaveGroupMembers (Members, () => {
				DismissDialogPrompt ();
				groupManager.Refresh();

				var conversation = AppServices.InboxService.CreateGroupConversation(groupManager.Group);

				// Set the result for the parent activity to handle the created group
				var createNewGroupActivityIntent = new Intent ();
				createNewGroupActivityIntent.SetObject (new CreateNewGroupActivityResult 
					{ 
						Conversation = conversation
					}
				);
				this.SetResult (Result.Ok, createNewGroupActivityIntent);	


				Finish ();
			});
			}
			catch (Exception ex)
			{
				// The progress prompt shown before the try must be dismissed on failure too, or it
				// stays on screen.
				DismissDialogPrompt ();
				var alert =  Toast.MakeText(this, "Room Creation Failed: " + ex.Message, ToastLength.Long);
				alert.SetGravity(GravityFlags.Center, 0, 0);
				alert.Show();
			}
		}


		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Check if the return is from the contact picker activity
			if (requestCode == REQUEST_PICKER_CREATE_ROOM)
			{
				// Check for OK Response 
				if (resultCode == Result.Ok)
				{
					// A picker result with Ok is expected to carry its result object; data is not
					// checked for null.
					var contactPickerResult = data.GetObject<ContactPickerActivity.ContactPickerActivityResult> ();

					List<ClEmployee> members = new List<ClEmployee>();
					if (contactPickerResult.SelectedEmployees != null && contactPickerResult.SelectedEmployees.Count > 0)
					{
						members.AddRange (contactPickerResult.SelectedEmployees);
					}
					else if (contactPickerResult.SelectedGroups != null && contactPickerResult.SelectedGroups.Count > 0)
					{
						// Message to a group, so pass the group 
						GroupManager groupManager = new GroupManager (contactPickerResult.SelectedGroups [0], AppServices.DirectoryService);

						members.AddRange(groupManager.Members);
					}

					// An empty selection leaves Members null and creates nothing, so the next
					// button press reopens the picker.
					if (members.Count > 0) {
						Members = members;
						CreateGroup ();
					}
				}
			}
			else
				base.OnActivityResult (requestCode, resultCode, data);
		}
	}
}
