using System;
using System.Linq;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Android.OS;

using Quavotix.ViewModels;
using IxveZa;

using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace Quavotix.Android
{
	/// <summary>
	/// AdjustResize keeps the invite list and the typed-address field visible above the keyboard.
	/// </summary>
	[Activity (Label = "NuxActivity", WindowSoftInputMode = SoftInput.AdjustResize, Theme="@style/Theme.Quavotix")]            
	public class NuxActivity : BaseActivity
	{
		/// <summary>
		/// Public so the fragments can switch pages through the hosting activity.
		/// </summary>
		public NavigationManager NavMgr;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			RequestWindowFeature (WindowFeatures.NoTitle);

            SetContentView (Resource.Layout.NuxActivity);
            // Uses the support fragment manager because the pages are support-library fragments.
            NavMgr = new NavigationManager (BaseContext, SupportFragmentManager);

            Window.SetBackgroundDrawableResource (Resource.Drawable.welcome_gradiant);
                        
            NavMgr.GoToWelcomeFragment();
		}

		protected override void OnPostResume ()
		{
			base.OnPostResume ();
		}

		/// <summary>
		/// Back is swallowed; the flow ends only through Skip or Send.
		/// </summary>
		public override void OnBackPressed ()
		{
		}

            /// <summary>
            /// Invites are handed off before Finish, while the activity is still alive.
            /// </summary>
            public void FinishWithInvites (List<ClEmployee> invitees)
            {
                HandleInvite(invitees);
                Finish();
            }
        
        /// <summary>
        /// Tracks one fragment slot per FragmentId, with mCurrentId indexing into mFragments.
        /// </summary>
        public class NavigationManager
            {
                FragmentManager mFragmentManager;
                Fragment [] mFragments;
                int mCurrentId;
                
                public NavigationManager (Context context, FragmentManager fragmentManager)
                {
                    mFragmentManager = fragmentManager;
                    // Array size follows the enum, so adding a FragmentId grows the slots
                    // automatically.
                    mFragments = new Fragment [Enum.GetValues(typeof(FragmentId)).Length];

                    // -1 means no page is shown yet; Back returns false until a page has been
                    // reached.
                    mCurrentId = -1;
                }

                public bool Back ()
                {
                    // At the first page, or before any, there is nothing to go back to, and the
                    // caller handles Back itself.
                    if (mCurrentId <= 0)
                        return false;
                    
                    mCurrentId--;
                    
                    switch (mCurrentId) {
                    case (int)FragmentId.welcome:
                        GoToWelcomeFragment();
                        return true;
                    case (int)FragmentId.invite:
                        GoToInviteFragment ();
                        return true;

                    default:
                        break;
                    }
                    
                    return false;
                }
                
                /// <summary>
                /// Each visit builds a new fragment, and Replace discards the previous one, so page
                /// state is not kept.
                /// </summary>
                void GoTo (FragmentId id, Fragment fragment)
                {
                    mCurrentId = (int)id;
                    
                    mFragments [mCurrentId] = fragment;
                    
                    var fragmentTransaction = mFragmentManager.BeginTransaction ();
                    fragmentTransaction.Replace (Resource.Id.Nux_Activity_FrameLayout, mFragments [mCurrentId]);
                    fragmentTransaction.Commit ();
                }
                
                public void GoToWelcomeFragment ()
                {
                    GoTo (FragmentId.welcome, new NuxWelcomeFragment ());
                }
                
                public void GoToInviteFragment ()
                {
                    GoTo (FragmentId.invite, new NuxInviteFragment ());
                }
                
                public enum FragmentId
                {
                    welcome = 0,
                    invite = 1,
                };
            }
	}

	public class NuxWelcomeFragment : Fragment
	{

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);
			
			var view = inflater.Inflate (Resource.Layout.NuxWelcomeFragment, container, false);

			var welcomeTV = view.FindViewById<TextView>(Resource.Id.Nux_Welcome_TextView);

			var nextButton = view.FindViewById<View> (Resource.Id.Nux_Welcome_Button);
			nextButton.Click += HandleClick;
                        
                        // Counts only confirmed colleagues and leaves out the current user, e.g. 5
                        // confirmed including self shows 4.
                        var self = AppServices.DirectoryService.GetSelf();
                        var others = AppServices.DirectoryService.GetEmployees().Where(emp => emp.IsConfirmed && emp.Id != self.Id).ToList();

                        var company = AppServices.DirectoryService.GetCompany();
                        var companyName = company.Name;

                        welcomeTV.Text = string.Format("{0} people from {1} are already here.", others.Count, companyName);

			return view;
		}

		void HandleClick (object sender, EventArgs e)
		{
			((NuxActivity)Activity).NavMgr.GoToInviteFragment ();
		}
		
	}

	public class NuxInviteFragment : Fragment
	{
		/// <summary>
		/// Guards against ModelPopulated firing more than once, which would repeat the upload and
		/// adapter load.
		/// </summary>
		bool IsModelPopulated = false;
		NuxManualInviteViewModel ViewModel;
		Button SendButton;

		ListView List;
        
		NuxInviteAdapter Adapter;

		string CurrentDomain;

		EditText ManualInputEditText;

		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView (inflater, container, savedInstanceState);

			var view = inflater.Inflate (Resource.Layout.NuxInviteFragment, container, false);

			AppServices.TrackingService.Event ("signup_invite", null);

			var selfEmployee = AppServices.DirectoryService.GetSelf ();

		    // Typed names get this domain appended, so manual invites are always within the user's
		    // own email domain.
		    CurrentDomain = selfEmployee.EmailAddress.GetEmailDomain ();

			List = view.FindViewById<ListView> (Resource.Id.Nux_Invite_List);
			SendButton = view.FindViewById<Button> (Resource.Id.Nux_Invite_Send_Button);

			var skipButton = view.FindViewById<View> (Resource.Id.Nux_Invite_Skip_Button);
			skipButton.Click += HandleSkipClick;
			SendButton.Click += HandleSendClick;

			ViewModel = new NuxManualInviteViewModel (AppServices.DirectoryService, AppServices.DeviceContactService);
			Adapter = new NuxInviteAdapter (Activity);

			List.Adapter = Adapter;
			List.ItemClick += HandleItemClick;

			// Subscribe before StartPopulateModel so an early completion or error is not missed.
			ViewModel.ModelPopulated += HandleModelPopulated;
			ViewModel.PopulationError += HandlePopulationError;

			((NuxActivity)Activity).ShowDialogPrompt ("Loading your contacts");
			ViewModel.StartPopulateModel ();

			var addEmailButton = view.FindViewById<ImageView> (Resource.Id.Nux_Invite_Add_Email_Button);
			addEmailButton.SetImageDrawable (ImageUtils.GetDrawableWithColor (Resources, Resource.Drawable.add, Resource.Color.gray_darkest));
			addEmailButton.Click += AddManualInput;

			ManualInputEditText = view.FindViewById<EditText> (Resource.Id.Nux_Invite_Manual_Input_Edit_Text);
			var manualDomainText = view.FindViewById <TextView> (Resource.Id.Nux_Invite_Manual_Domain_TextView);
			manualDomainText.Text = "@" + CurrentDomain;
			ManualInputEditText.EditorAction += HandleEditorAction;

			return view;
		}

		void HandleEditorAction (object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == global::Android.Views.InputMethods.ImeAction.Next) {
				InsertCurrentEmail ();
			}
		}

		void AddManualInput (object sender, EventArgs e)
		{
			InsertCurrentEmail ();
		}

		/// <summary>
		/// Blank input is ignored; otherwise the domain is appended, e.g. "sam" becomes "sam@" plus
		/// the current domain.
		/// </summary>
		void InsertCurrentEmail()
		{
			var currentEmail = ManualInputEditText.Text;
			if (string.IsNullOrWhiteSpace (currentEmail)) {
				return;
			}
			
			ViewModel.InsertEntry (currentEmail + "@" + CurrentDomain);
			ManualInputEditText.Text = "";
			LoadDataToAdapter ();
		}

		/// <summary>
		/// The Send label shows the selected count, e.g. "Send(3)", and plain "Send" when none are
		/// selected.
		/// </summary>
		void LoadDataToAdapter()
		{
			Adapter.loadData (ViewModel.Entries);
			var numSelected = ViewModel.Entries.Where (entry => entry.Selected).ToList().Count;
			if (numSelected == 0) {
				SendButton.Text = "Send";
			} else {
				SendButton.Text = String.Format ("Send({0})", numSelected);

			}
		}
			
		void HandleModelPopulated (object sender, EventArgs e)
		{
			if (IsModelPopulated) {
				return;
			}

			IsModelPopulated = true;

			// Only device contacts are uploaded, with name and phone number cleared, so only the
			// address details go up.
			var employees = ViewModel.Entries.Where (entry => entry.Employee is ClDeviceContact).Select (entry => {
				var emp = ((ClDeviceContact)entry.Employee).ToEmployee ();
				emp.FirstName = null;
				emp.LastName = null;
				emp.PhoneNumber = null;
				return emp;
			}).ToList();
			// Not awaited, so the list is shown without waiting for the upload to finish.
			AppServices.DirectoryService.UploadAsync (employees);

			Activity.RunOnUiThread (() => {

				((NuxActivity)Activity).DismissDialogPrompt ();

				LoadDataToAdapter();
			});
		}

		void HandlePopulationError (object sender, EventArgs e)
		{
			Activity.RunOnUiThread (() => {

				((NuxActivity)Activity).DismissDialogPrompt ();

				var toast = Toast.MakeText (Activity, "Error loading your device contact", ToastLength.Long);
				
				toast.SetGravity (GravityFlags.Center, 0, 0);
				
				toast.Show ();
			});
		}

		void HandleItemClick (object sender, AdapterView.ItemClickEventArgs e)
		{
			// Toggles selection in place, then reloads so the Send count matches.
			Adapter.items [e.Position].Selected = !Adapter.items [e.Position].Selected;
			LoadDataToAdapter ();
		}

		void HandleSendClick (object sender, EventArgs e)
		{
			// Any address still typed in the field is added before sending, so it is not lost.
			InsertCurrentEmail ();
			var selectedEmployees = ViewModel.Entries.Where (entry => entry.Selected).Select (entry => entry.Employee).ToList ();

			((NuxActivity)Activity).FinishWithInvites (selectedEmployees);
		}

		void HandleSkipClick (object sender, EventArgs e)
		{
			// Skip ends onboarding without any invites.
			Activity.Finish ();
		}
	}
	
	/// <summary>
	/// Shows entries from the view model's list, which loadData assigns by reference, so selection
	/// toggles update the model too.
	/// </summary>
	public class NuxInviteAdapter : BaseAdapter<EmployeeDirectoryEntry>
	{
		public List<EmployeeDirectoryEntry> items;
		Activity context;
		const int TYPE_INPUT_CELL = 0;
		const int TYPE_ENTRY_CELL = 0;

		public NuxInviteAdapter (Activity context)
		{
			this.context = context;
			items = new List<EmployeeDirectoryEntry> ();
		}
		
		public void loadData (List<EmployeeDirectoryEntry> data)
		{
			items = data;
			NotifyDataSetChanged ();
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override EmployeeDirectoryEntry this [int position] { 
			get {
				return items [position];
			}
		}

		public override int Count {
			get {
				return items.Count;
			}
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var item = items [position];
			var view = convertView;

			// Reuses the recycled row when one is given and inflates a new row only when there is
			// none.
			if (view == null) {
				view = context.LayoutInflater.Inflate (Resource.Layout.NuxInviteEntry, null);
			}

			view.UpdateNuxInviteEntryContent (item);
			return view;
		}
	}
}
