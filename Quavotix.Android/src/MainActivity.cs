/*
 * Main screen shown after login. OnCreate first sends a user with no session to the login screen,
 * or a build-expired state to the expired-build screen, then builds the inbox and side-menu
 * fragments, the sliding menu, the action buttons and an inline contact search. Intent extras,
 * unpacked as MainActivityArgs, are read by ParseIntentArguments on create and on relaunch to open
 * a conference call, chat or first-run screen. The auth state handler, subscribed in OnCreate and
 * removed in OnDestroy, reacts to later session changes. Search text flows from the SearchView
 * through SearchViewModel into DirectoryAdapter, and a picked result is handed to the directory
 * fragment.
 */
namespace Quavotix.Android
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.Content.PM;
    using global::Android.Content.Res;
    using global::Android.Graphics;
    using global::Android.OS;
    using global::Android.Support.V4.App;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using IxveZa;
    using Quavotix.ViewModels;
    using CrittercismAndroid;
    using SlidingMenuSharp;
    using Java.Lang;
    using global::Android.Preferences;

    /// <summary>
    /// SingleTask means a relaunch while this activity exists is delivered to OnNewIntent on the
    /// same instance instead of creating a new one, which is why intent arguments are parsed in
    /// both places.
    /// </summary>
    [Activity (LaunchMode = LaunchMode.SingleTask, AlwaysRetainTaskState = true, MainLauncher = true, WindowSoftInputMode = SoftInput.StateAlwaysHidden, ScreenOrientation = ScreenOrientation.Portrait)]
    [IntentFilter (new [] { Intent.ActionSearch })]
    [MetaData ("android.app.searchable", Resource = "@xml/searchable")]
    public class MainActivity : BaseActivity, SearchView.IOnQueryTextListener
    {
        // Extras carried in a MainActivity intent. ParseIntentArguments checks them in a fixed
        // order: Logout wins over everything, then a conference (Conference set, or IsConfCall
        // with a group Conversation), then a plain chat, then LoadNux; fields of later cases are
        // ignored once an earlier one matches.
        public class MainActivityArgs
        {
            public Conversation Conversation;
            public VoipConference Conference;
            public IVoipCall VoipCall;
            public bool IsConfCall = false;
            public bool ConfCallRinging = false;
            public bool LoadNux = false;
            public bool Logout = false;
        }

        // Refreshed in OnResume only when it has been set.
        private InboxViewModel mInboxModel;

        // Last query acted on; OnQueryTextChange compares against it to skip repeat notifications
        // for the same text.
        private string mSearchCurrentQuery = "";

        private SlidingMenu menu;
        // Directory entry for the signed-in user, fetched once in OnCreate if not yet set.
        private ClEmployee me;

        private InboxFragment mInbox;
        // Created in OnCreate but not placed in a container here; it handles search result clicks
        // and context menu closes forwarded from this activity.
        private DirectoryFragment mDirectoryFragment;

        private View mNuxInboxOverlay;
        private View mNuxDirectoryOverlay;

        private SearchViewModel mSearchViewModel;
        private SearchView mSearchView;
        private DirectoryAdapter mSearchResultAdapter;
        private ListView mSearchList;

        protected override void OnCreate(Bundle bundle)
        {
            Log.Verbose("QUAVOTIX", "MainActivity::OnCreate()");
            base.OnCreate(bundle);

            // The contact and calendar services get the content resolver before the background
            // contact load below, which depends on that Init.
            AppServices.DeviceContactService.Init(ContentResolver);
            AppServices.CalendarService.Init(ContentResolver);

            ClTask.Run(() =>
            {
                AppServices.DeviceContactService.GetDeviceContacts();
            });

            // No signed-in user means login is needed; returning here skips all view setup, so
            // nothing below runs for this instance.
            if (AppServices.AuthService.User == null)
            {
                this.StartActivity (typeof(LoginActivity));
                this.Finish ();
                return;
            }

            // Android requires window features to be requested before SetContentView, so these two
            // lines cannot be swapped.
            RequestWindowFeature (WindowFeatures.NoTitle);

            SetContentView(Resource.Layout.MainActivity);

            // The handler subscribes before the current state is read, so a change that happens
            // right after this check is still seen. It removes itself on SessionExpired or
            // LoggedIn, stays attached on BuildExpired, and is removed in OnDestroy.
            AppServices.AuthService.StateChange += HandleAuthStateChange;

            // The rest of setup is skipped in this state, leaving the handler attached so a later
            // state change is still handled.
            if (AppServices.AuthService.CurrentState == AuthenticationServiceState.BuildExpired)
            {
                this.StartActivity (typeof(BuildExpiredActivity));
                return;
            }

            // Runs off the UI thread: looks up the user's own directory entry and passes it to
            // analytics and to the Crittercism crash reporter as the user name.
            ClTask.Run(() =>
                {
                    var myself = AppServices.DirectoryService.GetSelf();
                    AppServices.TrackingService.Identify(AppServices.AuthService.User, myself);
                    Crittercism.SetUserName(myself.EmailAddress);
                });
            
            mInbox = new InboxFragment();
            mDirectoryFragment = new DirectoryFragment();

            var menuFragment = new SideMenuActivity();

            // The inbox replaces whatever is in the main container; the side menu fragment is
            // added to its own container in a separate transaction.
            SupportFragmentManager.BeginTransaction()
                .Replace(Resource.Id.fragmentcontainer, mInbox)
                .Commit();

            SupportFragmentManager.BeginTransaction()
                .Add(Resource.Id.menucontainer, menuFragment)
                .Commit();

            // Parsed before the sliding menu and buttons exist; a Logout argument finishes the
            // activity, but the remaining setup still runs in this call.
            ParseIntentArguments(this.Intent);
            
            // Builds the sliding menu once per instance: opens from the left, can be dragged
            // anywhere on the content, and leaves a strip of content visible whose width comes
            // from the action-bar home width dimension.
            if(this.menu == null) {
                var menuView = LayoutInflater.Inflate(Resource.Layout.SlideMenu, null);

                this.menu = new SlidingMenu(this);
                this.menu.Mode = MenuMode.Left;
                this.menu.TouchModeAbove = TouchMode.Fullscreen;
                this.menu.ShadowWidthRes = Resource.Dimension.shadow_width;
                this.menu.ShadowDrawableRes = Resource.Drawable.shadowright;
                this.menu.BehindOffsetRes = Resource.Dimension.actionbar_home_width;

                menu.AttachToActivity(this, SlideStyle.Content);
                menu.SetMenu(menuView);

                // Opening and closing both go through SideMenuStateChanged, which acts only on
                // close.
                menu.Opened += (sender, e) => SideMenuStateChanged(true);
                menu.Closed += (sender, e) => SideMenuStateChanged(false);
            }

			View inviteButton = this.FindViewById(Resource.Id.createGroup_inviteButton);
			inviteButton.Click += HandleInviteButtonClick;
			
			View createRoomButton = this.FindViewById(Resource.Id.createGroup_createRoomButton);
			createRoomButton.Click += HandleCreateRoomButtonClick;
            var emptyInboxPanel = this.FindViewById<LinearLayout>(Resource.Id.empty_inbox_panel);
            emptyInboxPanel.Visibility = ViewStates.Gone;
			
			// The call, conference call and chat buttons share the same label styling: regular
			// typeface, dark gray, 12 in the TextView default unit (scaled pixels), text from
			// string resources.
			var callButtonContainer = this.FindViewById<View> (Resource.Id.inbox_action_call);
			callButtonContainer.Click += HandleCallButtonClick;
			var callButtonLabel = this.FindViewById<TextView> (Resource.Id.inbox_action_call_label);
			TextViewExtensions.SetTypeface (callButtonLabel, TypefaceType.Regular);
			callButtonLabel.SetTextColor(Resources.GetColor(Resource.Color.dark_gray));
			callButtonLabel.TextSize = 12f;
			callButtonLabel.Text = Resources.GetString (Resource.String.inbox_action_call);
			
			var confCallButtonContainer = this.FindViewById<View> (Resource.Id.inbox_action_confcall);
			confCallButtonContainer.Click += HandleConfCallButtonClick;
			var confCallButtonLabel = this.FindViewById<TextView> (Resource.Id.inbox_action_confcall_label);
			TextViewExtensions.SetTypeface (confCallButtonLabel, TypefaceType.Regular);
			confCallButtonLabel.SetTextColor(Resources.GetColor(Resource.Color.dark_gray));
			confCallButtonLabel.TextSize = 12f;
			confCallButtonLabel.Text = Resources.GetString (Resource.String.inbox_action_confcall);
			
			var chatButtonContainer = this.FindViewById<View> (Resource.Id.inbox_action_chat);
			chatButtonContainer.Click += HandleChatButtonClick;
			var chatButtonLabel = this.FindViewById<TextView> (Resource.Id.inbox_action_chat_label);
			TextViewExtensions.SetTypeface (chatButtonLabel, TypefaceType.Regular);
			chatButtonLabel.SetTextColor(Resources.GetColor(Resource.Color.dark_gray));
			chatButtonLabel.TextSize = 12f;
			chatButtonLabel.Text = Resources.GetString (Resource.String.inbox_action_chat);
			
			var dotsButton = this.FindViewById<View> (Resource.Id.inbox_dots);
			// Tints the directory_shadow_noop drawable with the orange brand color and uses it as
			// the dots view background.
			dotsButton.SetBackgroundDrawable (ImageUtils.GetDrawableWithColor (Resources, Resource.Drawable.directory_shadow_noop, Resource.Color.quavotix_orange));
            
			var toggleSideMenuButton = this.FindViewById<View> (Resource.Id.toggle_side_menu);
			toggleSideMenuButton.Click += (sender, e) => ToggleSideMenuState();
            
            startPushService ();

			if (me == null) {
				me = AppServices.DirectoryService.GetSelf ();
			}

			// The search field starts hidden (Gone); SetIconifiedByDefault(false) keeps it
			// expanded whenever it is shown.
			mSearchViewModel = new SearchViewModel (AppServices.DirectoryService, true, true);
			mSearchView = FindViewById<SearchView> (Resource.Id.inbox_search_view);
			mSearchView.SetIconifiedByDefault (false);
			mSearchView.SetOnQueryTextListener (this);
			mSearchList = FindViewById<ListView> (Resource.Id.inbox_search_list_view);
			mSearchResultAdapter = new DirectoryAdapter (this);
			mSearchList.Adapter = mSearchResultAdapter;
			mSearchList.ItemClick += OnSearchListItemClicked;
			mSearchView.ClearFocus ();
			mSearchView.SetQueryHint ("Search Contacts/Rooms");
			mSearchView.Visibility = ViewStates.Gone;

			ViewHelper.UpdateSearchViewStyle (mSearchView, true);

            mNuxInboxOverlay = FindViewById(Resource.Id.nux_inbox_fragment_overlay);
            mNuxDirectoryOverlay = FindViewById(Resource.Id.nux_directory_fragment_overlay);
        }

        // Hides the first-run inbox overlay and records its view id in
        // ClSettings.Instance.ViewsSeen. The Visible check means repeated calls add the id once
        // per dismissal, not once per call.
        private void DismissNuxInboxOverlay()
        {
            if (mNuxInboxOverlay.Visibility == ViewStates.Visible)
            {
                mNuxInboxOverlay.Visibility = ViewStates.Gone;
                ClSettings.Instance.ViewsSeen.Add(UiViewId.DN_InboxFragment.ToString());
            }
        }

        private void DismissNuxDirectoryOverlay()
        {
            if (mNuxDirectoryOverlay.Visibility == ViewStates.Visible)
            {
                mNuxDirectoryOverlay.Visibility = ViewStates.Gone;
                ClSettings.Instance.ViewsSeen.Add(UiViewId.DN_DirectoryFragment.ToString());
            }
        }

        // BuildExpired shows the expired-build screen on every notification, because the handler stays
        // subscribed in that state.
        private void HandleAuthStateChange(object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e)
        {
            if (e.NewState == AuthenticationServiceState.BuildExpired)
            {
                this.StartActivity (typeof(BuildExpiredActivity));
            }
            else if (e.NewState == AuthenticationServiceState.SessionExpired)
            {
                AppServices.AuthService.StateChange -= HandleAuthStateChange;
                Logout ();
            }
            else if (e.NewState == AuthenticationServiceState.LoggedIn)
            {
                AppServices.AuthService.StateChange -= HandleAuthStateChange;
            }
        }

        // Receives relaunches of the existing instance under SingleTask; the new intent's
        // arguments are handled the same way as in OnCreate.
        protected override void OnNewIntent (Intent intent)
        {
            base.OnNewIntent (intent);
            // A relaunch clears the expired-build screen off the top, so it is shown again.
            if (AppServices.AuthService.CurrentState == AuthenticationServiceState.BuildExpired)
            {
                this.StartActivity (typeof(BuildExpiredActivity));
                return;
            }
            ParseIntentArguments(intent);
        }

        // With no arguments, an active group VoIP call is resumed instead: its PeerId is used as
        // the group id to reopen the conference screen. A one-to-one call leads to no navigation.
        private void ParseIntentArguments (Intent intent)
        {
            var args = IntentEx.GetObject<MainActivityArgs>(intent);

            if (args != null)
            {
                if(args.Logout){
                    this.StartActivity (typeof(LoginActivity));
                    this.Finish ();
                    return;
                }
                
                // When Conference is null and IsConfCall is true, Conversation must be non-null
                // here. Example: IsConfCall = true with a group conversation whose GroupId is 42
                // gives groupId 42, and the conference screen opens with Conference null and
                // ShowRinging taken from ConfCallRinging.
                if((args.Conference != null) || (args.IsConfCall && args.Conversation.ConversationType == ConversationType.Group)){
                    int groupId = args.Conference != null ? args.Conference.GroupId : ((GroupConversation)args.Conversation).GroupId;

                    var group = AppServices.DirectoryService.GetGroup(groupId);

                    var confCallIntent = new Intent(this, typeof(ConfCallActivity));
                    IntentEx.SetObject(confCallIntent, new ConfCallActivity.ConfCallActivityArgs {
                        Group = group, 
                        ShowRinging = args.ConfCallRinging,
                        Conference = args.Conference
                    });
                    // Each launcher on this screen uses its own request code, which keeps their
                    // results apart.
                    this.StartActivityForResult(confCallIntent, REQUEST_START_CONF_CALL);
                }
                else if(args.Conversation != null) {
                    var chatIntent = new Intent(this, typeof(ChatActivity));
                    IntentEx.SetObject(chatIntent, new ChatActivity.ChatActivityArgs { 
                        Conversation = args.Conversation
                    });
                    this.StartActivity(chatIntent);
                }
				else if(args.LoadNux){
					var nuxIntent = new Intent(this, typeof(NuxActivity));
					this.StartActivity (nuxIntent);
				}
            }
            else
            {
                var currentCall = AppServices.VoipService.GetCurrent();

                if (currentCall != null && currentCall.IsGroupCall)
                {
                    ClGroup group = AppServices.DirectoryService.GetGroup(currentCall.PeerId);

                    var confCallIntent = new Intent(this, typeof(ConfCallActivity));
                    IntentEx.SetObject(confCallIntent, new ConfCallActivity.ConfCallActivityArgs {Group = group});
                    this.StartActivity(confCallIntent);
                }
            }
        }
            
        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            AppServices.AuthService.StateChange -= HandleAuthStateChange;
            base.OnDestroy();
        }

        private void startPushService()
        {
            Log.Debug("QUAVOTIX", "MainActivity::startPushService()");
            // Sends a push registration request to the Google services package; the "app" extra is
            // a broadcast PendingIntent that identifies this app to the registration service.
            Intent push = new Intent("com.google.android.c2dm.intent.REGISTER");
            push.SetPackage("com.google.android.gsf");
            push.PutExtra("app", PendingIntent.GetBroadcast(this, 0, new Intent(), 0));
            push.PutExtra("sender", "YOUR_GCM_SENDER_ID"); // sender id, Google project number
            this.StartService(push);
        }

        public override void OnContextMenuClosed(IMenu menu)
        {
            base.OnContextMenuClosed(menu);
            // Forwards the close to the directory fragment, which may have opened the menu.
            mDirectoryFragment.OnContextMenuClosed(menu);
        }

        // Back closes an open side menu instead of leaving the screen; only with the menu closed
        // does default back handling run.
        public override void OnBackPressed()
        {
            if(menu.IsMenuShowing){
                ToggleSideMenuState();
            }
            else{
                base.OnBackPressed ();
            }
        }

        protected override void OnUserLeaveHint()
        {
            base.OnUserLeaveHint();
        }

        protected override void OnResume()
        {
            base.OnResume();

			// Repopulates the inbox each time the screen returns to the foreground, when a model
			// exists.
			if (mInboxModel != null)
				mInboxModel.StartPopulateModel (false);

            // Only logs whether the current intent carries a call_id extra; nothing else reads it
            // here.
            if(Intent.GetStringExtra("call_id") != null){
                Log.Error("QUAVOTIX", "call_id passed");
            } else {
                Log.Error("QUAVOTIX", "call_id NOT passed");
            }

            // Counts an app_opened event only when the content, not the side menu, is showing;
            // closing the menu records the same event in SideMenuStateChanged.
            if (menu != null && !menu.IsMenuShowing)
                AppServices.TrackingService.Event("app_opened");

            AppServices.PresenceService.SetLocation(MainUILocation.Instance);
        }

        // Acts only on close: records app_opened and dismisses the directory first-run overlay.
        public void SideMenuStateChanged (bool opened)
        {
            if (!opened)
            {
                AppServices.TrackingService.Event("app_opened");
                DismissNuxDirectoryOverlay();
            }
        }

        public void ToggleSideMenuState ()
        {
            // ShowContent(true) closes the menu with animation; ShowMenu opens it.
            if (menu.IsMenuShowing)
                menu.ShowContent (true);
            else
                menu.ShowMenu ();
        }

        public void HandleCreateRoomButtonClick(object sender, EventArgs e)
        {
			var intent = new Intent(this, typeof(CreateNewGroupActivity));
            // Each launcher below passes its own request code, so results can be told apart by
            // that code.
            this.StartActivityForResult(intent, REQUEST_CREATE_ROOM);
            DismissNuxDirectoryOverlay();
        }
        
        public void HandleInviteButtonClick(object sender, EventArgs e)
        {
            var intent = new Intent(this, typeof(ContactPickerActivity));
            // Passes every confirmed employee as ExcludeList to the picker.
            var employees = new List<ClEmployee>(AppServices.DirectoryService.GetAllEmployees().Where(emp => emp.IsConfirmed).ToList());
            IntentEx.SetObject(intent, new ContactPickerActivity.ContactPickerActivityArgs{ ExcludeList = employees, PickerTitle = "Invite Coworkers", DoneButtonText = "Invite", TrackingViewName = "invite_picker_directory" });
            this.StartActivityForResult(intent, REQUEST_PICKER_INVITE_CONTACT);
            DismissNuxDirectoryOverlay();
        }

		private void HandleCallButtonClick(object sender, EventArgs e){
			AppServices.TrackingService.Event ("main_action_call_pressed");
			
			var intent = new Intent(this, typeof(DirectoryActivity));
			this.StartActivity (intent);
            DismissNuxInboxOverlay();
		}
		
		private void HandleConfCallButtonClick(object sender ,EventArgs e){
			AppServices.TrackingService.Event ("main_action_confcall_pressed");

			var intent = new Intent (this, typeof(ContactPickerActivity));
			// The user is excluded from the participant list; CanChangePreselected and ShowGroups
			// are set for the conference picker.
			var exclude = new List<ClEmployee> { AppServices.DirectoryService.GetSelf() };
			IntentEx.SetObject (intent, new ContactPickerActivity.ContactPickerActivityArgs {
                ExcludeList = exclude,
                CanChangePreselected = true,
                ShowGroups = true,
                PickerTitle = "Select Participants",
                DoneButtonText = "Done",
                TrackingViewName = "confcall_picker"
			});
			this.StartActivityForResult (intent, REQUEST_PICKER_CONF_CALL);
            DismissNuxInboxOverlay();
		}
		
		private void HandleChatButtonClick(object sender, EventArgs e){
			AppServices.TrackingService.Event ("main_action_chat_pressed");
			
			var intent = new Intent (this, typeof(ContactPickerActivity));
			// Same picker as the conference call, minus CanChangePreselected, with its own title,
			// button text and request code.
			var exclude = new List<ClEmployee> { AppServices.DirectoryService.GetSelf() };
			IntentEx.SetObject (intent, new ContactPickerActivity.ContactPickerActivityArgs {
                ExcludeList = exclude,
                ShowGroups = true,
                PickerTitle = "Invite to Chat",
                DoneButtonText = "Next",
				TrackingViewName = "chat_picker"
			});
			this.StartActivityForResult (intent, REQUEST_PICKER_START_CHAT);
            DismissNuxInboxOverlay();
		}

        // Only e.Position is read, so callers may pass null parent and view. The query is then
        // reset without submitting and the results list hidden, so the next typed text starts a
        // fresh search.
        void OnSearchListItemClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            DirectoryEntry entry = mSearchResultAdapter.items[e.Position];
            mDirectoryFragment.HandleItemClicked(entry);
            mSearchView.SetQuery("", false);
            mSearchView.ClearFocus();
            ClearSearch();
        }
        private void ClearSearch()
        {
            HideSearchList();
        }
        private void HideSearchList()
        {
            // Invisible rather than Gone, so the list keeps its layout space while hidden.
            mSearchList.Visibility = ViewStates.Invisible;
        }
        #region IOnQueryTextListener implementation
        // Whitespace-only text hides the results. Any other new text shows the list and starts a
        // search whose results are loaded on the main thread scheduler; a faulted search leaves
        // the previous results in the adapter. Returning true marks the change as handled.
        public bool OnQueryTextChange (string newQuery)
        { 
            // Repeat notifications for unchanged text return early without starting another
            // search.
            if (newQuery.Equals(mSearchCurrentQuery)) {
                return true;
            }
            mSearchCurrentQuery = newQuery;
            if (string.IsNullOrWhiteSpace (newQuery)) {
                ClearSearch();
            } else {
                mSearchList.Visibility = ViewStates.Visible;
                mSearchViewModel.StartSearch(mSearchCurrentQuery, false).ContinueWith(t => {
                    if (!t.IsFaulted) {
                        mSearchResultAdapter.loadData(t.Result);
                    }
                }, AppServices.MainThreadScheduler);
            }
            return true;
        }
        // Submitting picks the first current result, as if position 0 were tapped; with no results
        // it does nothing. Returning true marks the submit as handled.
        public bool OnQueryTextSubmit (string newQuery)
        { 
            if (mSearchResultAdapter.items.Count > 0) {
                OnSearchListItemClicked (this, new AdapterView.ItemClickEventArgs (null, null, 0, 0));
            }
            return true;
        }
        #endregion
    }
}
