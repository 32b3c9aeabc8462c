using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Views;
using Android.Graphics;

using IxveZa;
using Quavotix.ViewModels;

namespace Quavotix.Android
{
    /// <summary>
    /// Portrait only, and the keyboard stays hidden on entry so the participant list is visible
    /// before the title field is touched.
    /// </summary>
    [Activity (Label = "CreateNewConfGroupActivity", WindowSoftInputMode = SoftInput.StateAlwaysHidden, ScreenOrientation = ScreenOrientation.Portrait)]			

	public class CreateNewConfGroupActivity : BaseActivity
	{
		/// <summary>
		/// The current picks; the picker's result replaces it wholesale, and it becomes the group's
		/// members on creation.
		/// </summary>
		List<ClEmployee> Participants;
		ListView ListView;
		DirectoryAdapter Adapter;
		Button DoneButton;

        public class CreateNewConfGroupActivityResult
        {
            public ClGroup Group;
        }

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			RequestWindowFeature (WindowFeatures.NoTitle);

			SetContentView (Resource.Layout.CreateNewConfGroupActivity);

			Participants = new List<ClEmployee> ();
                        
			DoneButton = FindViewById<Button> (Resource.Id.Create_New_Conf_Group_Done_Button);

			ListView = FindViewById<ListView> (Resource.Id.Create_New_Conf_Group_List);
			Adapter = new DirectoryAdapter(this);
			Adapter.DarkBackground = false;
			ListView.Adapter = Adapter;

			// Renders the empty list and disables Done, so a group cannot be created with zero
			// participants.
			UpdateParticipantsList ();

			DoneButton.Enabled = false;

			DoneButton.Click += (object sender, EventArgs e) =>  {
				CreateGroup();
			};

			FindViewById<Button> (Resource.Id.Create_New_Conf_Group_Add_Participant_Button).Click += (sender, e) => {
				// The current user is excluded from the picker because CreateGroup always adds
				// them as an owner.
				var contactPickerActivityArgs = new ContactPickerActivity.ContactPickerActivityArgs(){
					ExcludeList = new List<ClEmployee>{AppServices.DirectoryService.GetSelf()} ,
					PreSelectedList = Participants,
					CanChangePreselected = true,
					PickerTitle = "Select Participants",
					DoneButtonText = "Done",
					TrackingViewName = "confcall_picker"
				};
				var intent = new Intent(this, typeof(ContactPickerActivity)); 
				intent.SetObject (contactPickerActivityArgs);
				// The request code must match the check in OnActivityResult, or the picked
				// participants are never applied.
				StartActivityForResult(intent, REQUEST_PICKER_CONF_CALL);
			};

			SetupHeader ("Create Conference Call");
		}

		/// <summary>
		/// Keeps Done enabled exactly when at least one participant is chosen; call it after every
		/// change to Participants.
		/// </summary>
		void UpdateParticipantsList()
		{
			Adapter.loadData(Participants.Select(emp => (DirectoryEntry)new EmployeeDirectoryEntry(emp)).ToList());

			if (Participants.Count > 0) {
				DoneButton.Enabled = true;
			} else {
				DoneButton.Enabled = false;
			}
		}

		/// <summary>
		/// async void, so exceptions are caught here; nothing awaits this method.
		/// </summary>
		async void CreateGroup()
		{
                        var groupManager = new GroupManager(new ClGroup(ClGroupType.AdHoc, false), null);
			
                        string title = FindViewById<EditText> (Resource.Id.Create_New_Conf_Group_EditText).Text;

                        groupManager.Group.Name = title;
                        groupManager.Owners.Add(AppServices.DirectoryService.GetSelf());
                        groupManager.Members.AddRange(Participants);

			// The prompt must be dismissed on both the success and failure paths, or it stays on
			// screen.
			ShowDialogPrompt (Resources.GetString(Resource.String.creating_group));

			try {
				// Finish runs only from the callback, so the activity stays open until the save
				// reports back.
				await groupManager.AddAndCreateORSaveGroupMembers (Participants, () => {

					DismissDialogPrompt ();

					// Refresh before handing the group back so the caller receives the state after
					// saving.
					groupManager.Refresh();

                                        var intent = new Intent();
                                        intent.SetObject(new CreateNewConfGroupActivityResult{ Group = groupManager.Group });

                                        SetResult (Result.Ok, intent);

					Finish ();
				
				});

			}catch(Exception ex){
				
				// On failure the activity stays open with the same participants, so the user can
				// retry.
				DismissDialogPrompt ();
				
				var toast = Toast.MakeText(this, "Conference Call Creation Failed: " + ex.Message, ToastLength.Long);
				toast.SetGravity(GravityFlags.Center, 0, 0);
				toast.Show();
				
			}
			
		}
		
		/// <summary>
		/// Codes other than REQUEST_PICKER_CONF_CALL go to the base class, which may handle its own
		/// requests.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == REQUEST_PICKER_CONF_CALL) {
				if (resultCode == Result.Ok) {
					var result = data.GetObject<ContactPickerActivity.ContactPickerActivityResult>();
					
					var participants = new List<ClEmployee>();
					
					// Picked employees take priority; a work group is used only when no individual
					// employees were picked, and only its first group is read.
					if(result.SelectedEmployees != null && result.SelectedEmployees.Count > 0)
					{
						participants.AddRange(result.SelectedEmployees);					
					}
					else if (result.SelectedGroups != null &&  result.SelectedGroups.Count > 0)
					{
						//If the selection is from a work group
						var groupManager = new GroupManager( result.SelectedGroups [0], AppServices.DirectoryService );
						participants.AddRange(groupManager.Members);
					}		
					// Replaces the list rather than merging; if nothing was picked, it empties the
					// list and disables Done.
					Participants = participants;
					UpdateParticipantsList();
				}
			} else {
 				base.OnActivityResult (requestCode, resultCode, data);
			}
		}
	}
}
