/*
 * Provides the shared base for the app's screens. It tracks window focus across all activities,
 * through static state, to switch the app between foreground and background run modes and between
 * Available and Away presence after a 3-second grace period. It also shows a network error banner
 * from the auth, directory and messaging service states. Through a static VoipViewModel shared by
 * every instance, it shows an ongoing-call bar and keeps a persistent notification for the current
 * call. It routes picker and call-screen results from OnActivityResult into chats, calls and
 * invites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Android.Views.InputMethods;

using IxveZa;
using Quavotix.ViewModels;

using Java.Lang;

namespace Quavotix.Android
{
	/// <summary>
	/// Base FragmentActivity for the app's screens; subclasses inherit the focus tracking, call
	/// bar, header setup and result routing.
	/// </summary>
	[Activity (Label = "BaseActivity")]			
	public class BaseActivity : FragmentActivity
	{
		/// <summary>
		/// The single progress dialog opened by ShowDialogPrompt; while it is non-null, the delayed
		/// switch to background mode is skipped.
		/// </summary>
		ProgressDialog CurrentProgressDialog;

		/// <summary>
		/// The last instance whose window gained focus, shared across all activities; a focus loss
		/// starts the background timer only when it comes from this instance.
		/// </summary>
		public static BaseActivity CurrentActivity {get; private set;}
		static bool WindowHasFocus = false;
		/// <summary>
		/// Starts as true, so the first focus gain after launch switches the app to Foreground and
		/// Available.
		/// </summary>
		public static bool AppWentBackground = true;
		/// <summary>
		/// Static, so the call bar on every activity reads the same call view model; set and
		/// cleared only through SetVoipViewModel.
		/// </summary>
		static VoipViewModel VoipViewModel;
		/// <summary>
		/// The pending 3-second background timer; every focus change cancels it and sets it back to
		/// null.
		/// </summary>
		static CancellationTokenSource cancellation;

		public BaseActivity ()
		{
		}

		/// <summary>
		/// Request codes passed to StartActivityForResult; OnActivityResult here acts on nine of
		/// them, and the rest get no handling in this class.
		/// </summary>
		public const int REQUEST_PICKER_INVITE_CONTACT = 1;
		public const int REQUEST_CREATE_ROOM = 2;
		public const int REQUEST_PICKER_START_CALL = 3;
		public const int REQUEST_CREATE_CONF_CALL = 4;
		public const int REQUEST_PICKER_START_CHAT = 5;
		public const int REQUEST_START_CONF_CALL = 6;
		public const int REQUEST_INCOMING_VOIP_ACTIVITY = 7;
		public const int REQUEST_PICKER_CREATE_ROOM = 8;
		public const int REQUEST_PICKER_CONF_CALL = 9;
		public const int REQUEST_INVITE_TO_CONF = 10;
		public const int REQUEST_INCOMING_VOIP_ACTIVITY_FROM_BACKGROUND = 11;
		public const int REQUEST_GROUP_EDIT = 12;
		public const int REQUEST_GROUP_JOIN = 13;
		public const int REQUEST_GET_PHOTO = 14;
		public const int REQUEST_TAKE_PHOTO = 15;
		public const int REQUEST_CROP_PHOTO = 16;
		public const int REQUEST_INCOMING_CONF_ACTIVITY = 17;

		/// <summary>
		/// Call tracked for the persistent notification; set in CreatePersistentNotif and cleared
		/// when that call ends.
		/// </summary>
		protected IVoipCall CurrentVoipCall;
		/// <summary>
		/// Fixed notification id, so each CreatePersistentNotif replaces the same entry and
		/// RemovePersistentNotif cancels it.
		/// </summary>
		public const int NOTIF_PERSISTENT = 4828;

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			Window.SetBackgroundDrawableResource(Resource.Drawable.app_background);

			// Subscribed per instance and removed in OnDestroy, so destroyed activities stop
			// receiving service state changes.
			AppServices.InstantMessagingService.StateChange += HandleImServiceStateChange;

		}

		void HandleImServiceStateChange (object sender, ClServiceStateChangeEventArgs<InstantMessagingServiceState> e)
		{
			// Hops to the UI thread because ShowNetworkStatus reads and changes views.
			RunOnUiThread(() => {
				ShowNetworkStatus();
			});
		}

		protected override void  OnStart ()
		{
			base.OnStart ();
		}

		protected override void OnNewIntent (Intent intent)
		{
			// Calls ClearObject on the previous intent before swapping it, so later reads of
			// Intent and GetObject see the newest launch.
			this.Intent.ClearObject();
			this.Intent = intent;
			base.OnNewIntent (intent);
		}

		protected override void OnResume ()
		{
			base.OnResume ();
			// Order: drop a leftover call notification, refresh the banner, count this screen as
			// focused (which cancels any pending background switch), then show the call bar.
			CheckAndRemovePersistentNotif();
			ShowNetworkStatus();
			HandleWindowFocusChanged(true);
			ShowVoipInfo();
			AppServices.AppStateService.SetRestriction(false);
		}

		void ShowNetworkStatus()
		{
			// The banner shows only when all three hold: logged in, directory still uninitialized,
			// and messaging stopped; any other combination hides it.
			if (AppServices.AuthService.CurrentState == AuthenticationServiceState.LoggedIn 
				&& AppServices.DirectoryService.CurrentState == DirectoryServiceState.Uninitialized
				&& AppServices.InstantMessagingService.CurrentState == InstantMessagingServiceState.Stopped)
			{
				ShowNetworkErrorMessage();
			}
			else
			{
				HideNetworkErrorMessage();
			}
		}

		protected override void OnPause ()
		{
			base.OnPause ();
			// Treated as a focus loss, which starts the 3-second background timer if this is the
			// current activity.
			HandleWindowFocusChanged(false);
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			// Also detaches the view-model handlers that ShowVoipInfo attached while this screen
			// was visible.
			HideVoipInfo();
		}

		protected override void OnDestroy ()
		{
			AppServices.InstantMessagingService.StateChange -= HandleImServiceStateChange;
			base.OnDestroy ();
		}

		protected override void OnUserLeaveHint ()
		{
			base.OnUserLeaveHint ();
		}

		public override void Finish ()
		{
			// Calls ClearObject on the launch intent before closing the activity.
			this.Intent.ClearObject();
			base.Finish ();
		}
		
		protected void Logout()
		{
			AppServices.Logout();
			var loginAct = new Intent(this, typeof(MainActivity));
			// ClearTop brings an existing MainActivity forward and closes the activities above it;
			// the Logout flag in the args tells it why it was opened.
			loginAct.SetFlags(ActivityFlags.ClearTop);
			loginAct.SetObject(new MainActivity.MainActivityArgs(){Logout = true});
			StartActivity(loginAct);
		}

		public override void OnWindowFocusChanged (bool hasFocus)
		{
			base.OnWindowFocusChanged (hasFocus);
			HandleWindowFocusChanged (hasFocus);
		}

		/// <summary>
		/// Drives the foreground/background switch for the whole app. Example: A loses focus, so a
		/// 3 s timer starts; if B gains focus within 3 s, the timer is cancelled and nothing
		/// changes; if no window regains focus and no progress dialog is open, the app goes
		/// Background and Away after 3 s.
		/// </summary>
		void HandleWindowFocusChanged(bool hasFocus)
		{
			WindowHasFocus = hasFocus;
			// Updated only on gain, so a later loss can be compared against whichever activity was
			// focused last.
			if( hasFocus ) CurrentActivity = this;
			if( AppWentBackground && WindowHasFocus )
			{
				AppWentBackground = false;
				AppServices.AppStateService.SetRunMode(AppRunMode.Foreground);
				AppServices.PresenceService.SetPresence(PresenceState.Available);
			}
			// Any focus change, gain or loss, cancels a pending timer before deciding whether to
			// start a new one.
			if( cancellation != null )
			{
				cancellation.Cancel();
				cancellation = null;
			}
			// A loss reported by an activity that has already been replaced as current is ignored,
			// so screen-to-screen transitions don't start a timer.
			if( !WindowHasFocus && CurrentActivity.Equals(this) )
			{
				cancellation = new CancellationTokenSource();
				var cancelToken = cancellation.Token;
				// The continuation gets the same token, so cancelling before the sleep ends keeps
				// it from running; it runs on the main-thread scheduler, where the static flags
				// are also written.
				ClTask.Run(() => System.Threading.Thread.Sleep(3000), cancelToken).ContinueWith(t =>
				{
					// Rechecked when the timer fires, because focus or a progress dialog may have
					// appeared during the 3 seconds.
					if( !t.IsCanceled && t.IsCompleted && !WindowHasFocus && CurrentProgressDialog == null )
					{
						AppWentBackground = true;
						AppServices.AppStateService.SetRunMode(AppRunMode.Background);
						AppServices.PresenceService.SetPresence(PresenceState.Away);
					}
				}, cancelToken, System.Threading.Tasks.TaskContinuationOptions.None, AppServices.MainThreadScheduler);
			}
		}

		public override void OnBackPressed ()
		{
			base.OnBackPressed ();
		}

		public void ShowDialogPrompt(string message)
		{
			// Only one prompt at a time: an open one is dismissed first, and that dismissal may
			// start a timer that the focus gain below cancels again.
			if( CurrentProgressDialog != null )
			{
				DismissDialogPrompt();
			}
			// Indeterminate and not cancelable, so the user cannot close it; only
			// DismissDialogPrompt removes it.
			CurrentProgressDialog = ProgressDialog.Show(this, null, message, true, false);
			// The dialog's window takes focus from the activity, so the activity is counted as
			// focused here to keep the app in foreground mode.
			HandleWindowFocusChanged(true);
		}

		public void DismissDialogPrompt()
		{
			// Does nothing when no prompt is open. Otherwise it reports a focus loss first, so the
			// background timer can still fire if no window regains focus afterwards.
			if( CurrentProgressDialog != null )
			{
				HandleWindowFocusChanged(false);
				CurrentProgressDialog.Dismiss();
				CurrentProgressDialog = null;
			}
		}

		/// <summary>
		/// Sets up the header with given title and hooks up the back button.
		/// </summary>
		/// <param name="title">Title.</param>
		/// <param name="showPresenceDot">If set to <c>true</c> show presence dot.</param>
		/// <param name="showBottomLine">If set to <c>true</c> show bottom line.</param>
		public void SetupHeader(string title, bool showPresenceDot = false, bool showBottomLine = true)
		{
			// All five header views must exist in the layout; unlike the banner and call-bar
			// lookups, these results are not null-checked.
			var headerRootCtrl = FindViewById(Resource.Id.headerRootCtrl);
			var headerTitleCtrl = FindViewById<TextView>(Resource.Id.headerTitleCtrl);
			var headerBackBtnCtrl = FindViewById(Resource.Id.headerBackBtnCtrl);
			var headerPresenceDotCtrl = FindViewById(Resource.Id.headerPresenceDot);
			var headerBottomLine = FindViewById(Resource.Id.headerBottomLine);

			// setup header background
			headerRootCtrl.SetBackgroundDrawable(ImageUtils.GetDrawableWithColor(this.Resources, Resource.Drawable.header_background, Resource.Color.primary));

			// setup title
			headerTitleCtrl.Text = title;
			headerTitleCtrl.SetTypeface(TypefaceType.BoldCondensed);
			headerTitleCtrl.SetTextColor(Resources.GetColor(Resource.Color.gray_lighter));
			headerTitleCtrl.TextSize = 16f;

			// Detaching before attaching keeps one handler when SetupHeader runs more than once on
			// the same view.
			headerBackBtnCtrl.Click -= HandleHeaderBackButtonClick;
			headerBackBtnCtrl.Click += HandleHeaderBackButtonClick;

			if (showPresenceDot)
			{
				headerPresenceDotCtrl.Visibility = ViewStates.Visible;
			}
			else
			{
				headerPresenceDotCtrl.Visibility = ViewStates.Gone;
			}

			//add a line underneath the header if the parameter is true.
			if(showBottomLine)
			{
				headerBottomLine.Visibility = ViewStates.Visible;
			}
			else
			{
				// Invisible keeps the line's layout space, whereas the presence dot uses Gone and
				// frees it.
				headerBottomLine.Visibility = ViewStates.Invisible;
			}

		}

		protected void ShowNetworkErrorMessage()
		{
			var networkErrorCtrl = FindViewById<TextView>(Resource.Id.networkErrorCtrl);
			// Screens whose layout lacks the banner view skip it silently.
			if( networkErrorCtrl != null )
			{
				var net = PlatformStuff.Network.GetCurrentInfo();
				// With no network type, it shows the no-connection text; otherwise it names the
				// current network using its ToString().
				if( net.NetworkType == NetworkInfo.Type.None )
				{
					networkErrorCtrl.Text = string.Format("No internet connection detected");
				}
				else
				{
					networkErrorCtrl.Text = string.Format("Try to connect using {0}", net.ToString());
				}
				networkErrorCtrl.Visibility = ViewStates.Visible;
			}
		}

		protected void HideNetworkErrorMessage()
		{
			var networkErrorCtrl = FindViewById<TextView>(Resource.Id.networkErrorCtrl);
			if( networkErrorCtrl != null )
			{
				networkErrorCtrl.Visibility = ViewStates.Gone;
			}
		}

		void HandleHeaderBackButtonClick(object sender, EventArgs e)
		{
			Finish();
		}

		#region global voip methods
		protected void ShowVoipInfo()
		{
			// The bar appears only when a shared view model holds a call that has not ended and
			// the layout contains voipInfo.
			var viewModel = GetVoipViewModel();
			if( viewModel != null && viewModel.Voip != null && !viewModel.Voip.CurrentState.IsEnded() )
			{
				var target = FindViewById(Resource.Id.voipInfo);
				if( target != null )
				{
					// Detach-then-attach keeps a single click handler across repeated resumes.
					target.Click -= HandleVoipInfoClick;
					target.Click += HandleVoipInfoClick;
					target.Visibility = ViewStates.Visible;

					var indicator = FindViewById(Resource.Id.callIndicator);
					// Blue indicator for group calls, green for one-to-one calls.
					if (viewModel.Voip.IsGroupCall) {
						indicator.SetBackgroundResource (Resource.Drawable.blue_joined_call_indicator);
					} else {
						indicator.SetBackgroundResource (Resource.Drawable.green_joined_call_indicator);
					}

					// The text depends on whether this screen is the call's own UI; see
					// IsOnVoipUi.
					FindViewById<TextView>(Resource.Id.callText).Text = VoipViewModel.GetCallStateString(IsOnVoipUi(VoipViewModel));
					// These subscriptions are removed in HideVoipInfo, which runs on OnStop and
					// when the view model is cleared.
					viewModel.CallStateMessageChanged += BaseHandleCallStateMessageChanged;
					viewModel.StateChanged += BaseHandleCallStateChanged;
				}
			}
		}

		protected void HideVoipInfo()
		{
			var target = FindViewById(Resource.Id.voipInfo);
			if( target != null )
			{
				target.Visibility = ViewStates.Gone;
				var viewModel = GetVoipViewModel();
				// Handlers are detached only when the layout has voipInfo, matching the only case
				// where ShowVoipInfo attaches them.
				if( viewModel != null )
				{
					viewModel.CallStateMessageChanged -= BaseHandleCallStateMessageChanged;
					viewModel.StateChanged -= BaseHandleCallStateChanged;
				}
			}
		}

		void HandleVoipInfoClick (object sender, System.EventArgs e)
		{
			var viewModel = GetVoipViewModel();
			// Only an active group call reacts to a tap; for one-to-one calls the bar does nothing
			// here.
			if( viewModel != null && viewModel.Voip != null && viewModel.Voip.CurrentState.IsActive() && viewModel.Voip.IsGroupCall )
			{
				// Opens the conference screen unless this already is the ConfCallActivity for the
				// same group (its Group.Id equals the call's PeerId).
				if( !(this is ConfCallActivity) || ((ConfCallActivity)this).Group.Id != viewModel.Voip.PeerId )
				{
					var intent = new Intent(this, typeof(ConfCallActivity));
					intent.SetObject<ConfCallActivity.ConfCallActivityArgs>(new ConfCallActivity.ConfCallActivityArgs(){Group = AppServices.DirectoryService.GetGroup(viewModel.Voip.PeerId)});
					StartActivity(intent);
				}
			}
		}

		void BaseHandleCallStateChanged (object sender, VoipCallStateChangedEventArgs e)
		{
			// An ended call clears the shared view model on the UI thread; VoipActivity is
			// excluded from this clearing.
			if( e.NewState.IsEnded() && !(this is VoipActivity) )
			{
				RunOnUiThread(() =>
				{
					SetVoipViewModel(null);
				});
			}
		}

		void BaseHandleCallStateMessageChanged (object sender, System.EventArgs e)
		{
			RunOnUiThread(() =>
			{
				// Looked up again on each message change, since the callback runs later on the UI
				// thread.
				var callText = FindViewById<TextView>(Resource.Id.callText);
				var viewModel = GetVoipViewModel();
				if( viewModel != null && callText != null )
				{
					callText.Text = viewModel.GetCallStateString(IsOnVoipUi(VoipViewModel));
				}
			});
		}

		/// <summary>
		/// For a group call, the call's own UI is ConfCallActivity; for a one-to-one call it is
		/// VoipActivity. Example: a one-to-one call seen from ConfCallActivity returns false.
		/// </summary>
		bool IsOnVoipUi(VoipViewModel viewModel)
		{
			if( viewModel.Voip.IsGroupCall )
			{
				return this is ConfCallActivity;
			}
			return this is VoipActivity;
		}
		#endregion
		public global::Android.Views.View GetRootView()
		{
			return Window.DecorView.RootView;
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			// Every case acts only on Result.Ok and reads its payload from the returned intent
			// with GetObject.
			switch( requestCode )
			{
				case REQUEST_PICKER_INVITE_CONTACT:
				{
					if( resultCode == Result.Ok )
					{
						// invite the chosen employees or the members of the chosen group
						var result = data.GetObject<ContactPickerActivity.ContactPickerActivityResult>();
						var invitees = new List<ClEmployee>();
						// Selected employees take priority; a group is used only when no employee
						// was picked, and then only the first group's members.
						if( result.SelectedEmployees != null && result.SelectedEmployees.Count > 0 )
						{
							invitees.AddRange(result.SelectedEmployees);
						}
						else if( result.SelectedGroups != null && result.SelectedGroups.Count > 0 )
						{
							var manager = new GroupManager(result.SelectedGroups[0], AppServices.DirectoryService);
							invitees.AddRange(manager.Members);
						}
						// An empty selection sends no invite.
						if( invitees.Count > 0 )
						{
							HandleInvite(invitees);
						}
					}
					break;
				}

				case REQUEST_PICKER_START_CHAT:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<ContactPickerActivity.ContactPickerActivityResult>();
						var chosenEmployees = new List<ClEmployee>();
						if( result.SelectedEmployees != null && result.SelectedEmployees.Count > 0 )
						{
							chosenEmployees.AddRange(result.SelectedEmployees);
							if( chosenEmployees.Count > 0 )
							{
								// A single newly added contact must first be uploaded to the
								// directory; with several people, or a single person already in
								// the directory, the chat opens directly.
								if( chosenEmployees.Count == 1 && chosenEmployees[0].IsNew() )
								{
									// The cast requires a new entry to be a ClDeviceContact; any
									// other type throws here.
									var newUser = ((ClDeviceContact)chosenEmployees[0]).ToEmployee();
									ShowDialogPrompt("Searching for " + chosenEmployees[0].EmailAddress + " in Quavotix");
									// The continuation runs on the main thread, so it can dismiss
									// the prompt and show a toast; a failure appends the exception
									// message to the toast.
									AppServices.DirectoryService.UploadAsync(new List<ClEmployee>(){newUser}).ContinueWith(t => {
										DismissDialogPrompt();
										if( !t.IsFaulted )
										{
											StartAdhocChat(new List<ClEmployee>(){newUser});
										}
										else
										{
											var toast = Toast.MakeText(this, "Unable to connect to server or the company of the user is not part of beta yet." + t.Exception.Message, ToastLength.Long);
											toast.SetGravity(GravityFlags.Center, 0, 0);
											toast.Show();
										}
									}, AppServices.MainThreadScheduler);
								}
								else
								{
									StartAdhocChat(chosenEmployees);
								}
							}
						}
						else if( result.SelectedGroups != null && result.SelectedGroups.Count > 0 )
						{
							// As with invites, only the first selected group is used.
							var chosenGrp = result.SelectedGroups[0];
							var grpConv = AppServices.InboxService.CreateGroupConversation(chosenGrp);
							var chatIntent = new Intent(this, typeof(ChatActivity));
							chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Conversation = grpConv});
							StartActivity(chatIntent);
						}
					}

					break;
				}
				case REQUEST_CREATE_ROOM:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<CreateNewGroupActivity.CreateNewGroupActivityResult>();
						var newConv = result.Conversation;
						var chatIntent = new Intent(this, typeof(ChatActivity));
						chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Conversation = newConv});
						StartActivity(chatIntent);
					}
					break;
				}

				case REQUEST_PICKER_CONF_CALL:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<ContactPickerActivity.ContactPickerActivityResult>();
						var participants = new List<ClEmployee>();
						if( result.SelectedEmployees != null && result.SelectedEmployees.Count > 0 )
						{
							// One person leads to the peer-to-peer flow; a new contact is uploaded
							// first, with no progress prompt. Several people form an ad hoc
							// conference.
							if( result.SelectedEmployees.Count == 1 ) {
								var peer = result.SelectedEmployees[0];
								if( peer.IsNew() )
								{
									AppServices.DirectoryService.UploadAsync(new List<ClEmployee>(){peer}).ContinueWith(t => {
										if( !t.IsFaulted ) {
											StartPeerToPeerConfCall(peer);
										} else {
											var toast = Toast.MakeText(this, "Unable to connect to server or the company of the user is not part of beta yet." + t.Exception.Message, ToastLength.Long);
											toast.SetGravity(GravityFlags.Center, 0, 0);
											toast.Show();
										}
									}, AppServices.MainThreadScheduler);
								}
								else
								{
									StartPeerToPeerConfCall(peer);
								}
							} else {
								participants.AddRange(result.SelectedEmployees);
								StartConfCall(participants);
							}
						}
						else if( result.SelectedGroups != null && result.SelectedGroups.Count > 0 )
						{
							var chosenGrp = result.SelectedGroups[0];
							var confIntent = new Intent(this, typeof(ConfCallActivity));
							confIntent.SetObject<ConfCallActivity.ConfCallActivityArgs>(new ConfCallActivity.ConfCallActivityArgs(){Group = chosenGrp, AutoStartCall = true});
							// Started for REQUEST_START_CONF_CALL, so that screen's result comes
							// back to the case below.
							StartActivityForResult(confIntent, REQUEST_START_CONF_CALL);
						}
					}
					break;
				}

				case REQUEST_START_CONF_CALL:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<ConfCallActivity.ConfCallActivityResult>();
						var gotoChat = result.GotoChat;
						var chosenGrp = result.Group;
						// A group conversation is opened only when the call screen asks to go to
						// chat; otherwise the result is ignored.
						if( gotoChat )
						{
							var grpConv = AppServices.InboxService.CreateGroupConversation(chosenGrp);
							var chatIntent = new Intent(this, typeof(ChatActivity));
							chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Conversation = grpConv});
							StartActivity(chatIntent);
						}
					}
					break;
				}

				case REQUEST_INCOMING_VOIP_ACTIVITY:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<VoipActivity.VoipActivityResult>();
						if( result.GotoChat )
						{
							var chatIntent = new Intent(this, typeof(ChatActivity));
							// A one-to-one chat is opened by passing the peer as the only
							// participant rather than a conversation.
							chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Participants = new List<ClEmployee>(){result.Peer}});
							StartActivity(chatIntent);
						}
					}
					break;
				}

				case REQUEST_INCOMING_CONF_ACTIVITY:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<ConfCallActivity.ConfCallActivityResult>();
						if( result.GotoChat )
						{
							var grpConv = AppServices.InboxService.CreateGroupConversation(result.Group);
							var chatIntent = new Intent(this, typeof(ChatActivity));
							chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Conversation = grpConv});
							StartActivity(chatIntent);
						}
					}
					break;
				}

				case REQUEST_INCOMING_VOIP_ACTIVITY_FROM_BACKGROUND:
				{
					// A result after being woken from the background: either go to chat, or, if
					// the call never connected, close this screen.
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<VoipActivity.VoipActivityResult>();
						if( result.GotoChat )
						{
							var chatIntent = new Intent(this, typeof(ChatActivity));
							chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Participants = new List<ClEmployee>(){result.Peer}});
							StartActivity(chatIntent);
						}
						else if( !result.WasInCall )
						{
							// A rejected call closes silently; an unanswered one first posts a
							// Missed Call notification that links to the private conversation.
							if( result.Rejected )
							{
								Finish();
							}
							else
							{
								var pConv = AppServices.InboxService.CreatePrivateConversation(result.Peer);
								GCMIntentService.GenerateNotification(this, "Missed Call", "from " + result.Peer.GetDisplayName(), pConv);
								Finish();
							}
						}
					}
					break;
				}

				case REQUEST_GROUP_JOIN:
				{
					if( resultCode == Result.Ok )
					{
						var result = data.GetObject<GroupActivity.GroupActivityResult>();
						// A conversation is opened only if the user actually joined the group.
						if( result.Joined )
						{
							var grpConv = AppServices.InboxService.CreateGroupConversation(result.Group);
							var chatIntent = new Intent(this, typeof(ChatActivity));
							chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Conversation = grpConv});
							StartActivity(chatIntent);
						}
					}
					break;
				}
			}
		}

		/// <summary>
		/// Posts an ongoing call notification that relaunches MainActivity as a launcher would. For
		/// group calls it passes the group conversation and also replaces the shared call view
		/// model; one-to-one calls leave the view model as it is.
		/// </summary>
		protected void CreatePersistentNotif(IVoipCall voip)
		{
			var contentTitle = "";
			var contentText = "";
			var intent = new Intent (this, typeof(MainActivity));
			intent.SetAction ("android.intent.action.MAIN");
			intent.AddCategory ("android.intent.category.LAUNCHER");
			if( voip.IsGroupCall )
			{
				var grp = AppServices.DirectoryService.GetGroup(voip.PeerId);
				contentTitle = grp.GetDisplayName();
				contentText = "Ongoing Conference Call";
				var pConv = AppServices.InboxService.CreateGroupConversation(grp);
				intent.SetObject<MainActivity.MainActivityArgs>(new MainActivity.MainActivityArgs(){Conversation = pConv, IsConfCall = true});
				SetVoipViewModel(new VoipViewModel(AppServices.DirectoryService, voip));
			}
			else
			{
				var employee = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(voip.PeerId);
				contentTitle = employee.GetDisplayName();
				contentText = "Ongoing Voip Call";
			}

			CurrentVoipCall = voip;
			// The subscription lets the notification remove itself when this call ends, even if no
			// screen is watching.
			CurrentVoipCall.StateChanged += BaseVoipCallStateChangeHandler;

			// With request code 0 and UpdateCurrent, later calls reuse the same pending intent and
			// update its extras.
			var pendingIntent = PendingIntent.GetActivity (this.BaseContext, 0, intent, PendingIntentFlags.UpdateCurrent);
			var builder = new NotificationCompat.Builder (this)
				.SetAutoCancel (false)
				.SetContentIntent (pendingIntent)
				.SetContentTitle (contentTitle)
				.SetSmallIcon (GCMIntentService.PUSH_NOTIF_ICON)
				.SetOngoing (true)
				.SetContentText (contentText);

			var nm = ((NotificationManager)GetSystemService (Context.NotificationService));
			nm.Notify (NOTIF_PERSISTENT, builder.Build ());
		}

		protected void RemovePersistentNotif()
		{
			var nm = ((NotificationManager)GetSystemService (Context.NotificationService));
			nm.Cancel (NOTIF_PERSISTENT);
		}

		void BaseVoipCallStateChangeHandler (object sender, VoipCallStateChangedEventArgs e)
		{
			if( e.NewState.IsEnded() )
			{
				// Detached and cleared on end, so a finished call no longer refers to this
				// activity.
				CurrentVoipCall.StateChanged -= BaseVoipCallStateChangeHandler;
				CurrentVoipCall = null;
				RemovePersistentNotif();
			}
		}

		private void CheckAndRemovePersistentNotif()
		{
			// When the voip service reports no current call, a leftover notification is removed on
			// resume.
			var current = AppServices.VoipService.GetCurrent();
			if (current == null) {
				RemovePersistentNotif ();
			}
		}

		protected void StartAdhocChat(List<ClEmployee> employees)
		{
			var chatIntent = new Intent(this, typeof(ChatActivity));
			chatIntent.SetObject<ChatActivity.ChatActivityArgs>(new ChatActivity.ChatActivityArgs(){Participants = employees});
			StartActivity(chatIntent);
		}

		/// <summary>
		/// async void, so any exception must be caught here; it builds an ad hoc group with self as
		/// owner and the participants as members.
		/// </summary>
		async void StartConfCall(List<ClEmployee> participants, bool fromChatActivity = false)
		{
			var groupManager = new GroupManager(new ClGroup(ClGroupType.AdHoc), null);
			groupManager.Owners.Add(AppServices.DirectoryService.GetSelf());
			groupManager.Members.AddRange(participants);

			ShowDialogPrompt(Resources.GetString(Resource.String.progress_creating_group));
			try
			{
				// The callback runs when the group is saved; it closes the prompt, refreshes the
				// manager so Group is current, and opens the conference screen for the result.
				await groupManager.AddAndCreateORSaveGroupMembers(participants, () => {
					DismissDialogPrompt();
					groupManager.Refresh();
					var confIntent = new Intent(this, typeof(ConfCallActivity));
					confIntent.SetObject<ConfCallActivity.ConfCallActivityArgs>(new ConfCallActivity.ConfCallActivityArgs(){Group = groupManager.Group, AutoStartCall = true, FromChatActivity = fromChatActivity});
					StartActivityForResult(confIntent, REQUEST_START_CONF_CALL);
				});
			}
			catch( System.Exception e )
			{
				DismissDialogPrompt();
				var toast = Toast.MakeText(this, "Conference Call Creation Failed: " + e.Message, ToastLength.Long);
				toast.SetGravity(GravityFlags.Center, 0, 0);
				toast.Show();
			}
		}

		public void StartPeerToPeerConfCall(ClEmployee employee, bool fromChatActivity = false)
		{
			// Only one call at a time: a current one-to-one call makes this return without any
			// message.
			var currentVoip = AppServices.VoipService.GetCurrent();
			if( currentVoip != null )
			{
				if( !currentVoip.IsGroupCall )
				{
					return;
				}
				else
				{
					var grpId = currentVoip.PeerId;
					var grp = AppServices.DirectoryService.GetGroup (grpId);
					var grpConv = AppServices.InboxService.CreateGroupConversation (grp);
					// Calling the same person who is already the other member of a two-member ad
					// hoc call reopens that call's screen instead of refusing.
					if (grpConv.IsAdhocCall ())
					{
						var groupManager = new GroupManager (grp);
						if (groupManager.IsMember (employee) && groupManager.Members.Count == 2) {
							var confIntent = new Intent (this, typeof(ConfCallActivity));
							confIntent.SetObject<ConfCallActivity.ConfCallActivityArgs> (new ConfCallActivity.ConfCallActivityArgs () {
								Group = grp,
								FromChatActivity = fromChatActivity
							});
							StartActivity (confIntent);
							return;
						}
					}
					var toast = Toast.MakeText(this, "You need to hangup current call before you can call someone else.", ToastLength.Long);
					toast.SetGravity(GravityFlags.Center, 0, 0);
					toast.Show();
					return;
				}
			}

			// With no current call, the user picks from a list; only index 0 acts.
			var alertBuilder = new AlertDialog.Builder(this);
			// Item index 0 is "Call via Quavotix". Cancel does nothing.
			alertBuilder.SetItems(new [] { "Call via Quavotix", "Cancel" }, (object sender, DialogClickEventArgs e) => {
				if( e.Which == 0 )
				{
					// Only confirmed users can be called, as a single-person ad hoc conference;
					// anyone else gets the invite prompt.
					if( employee.IsConfirmed )
					{
						StartConfCall(new List<ClEmployee>(){employee}, fromChatActivity);
					}
					else{
						HandleVoipCallUnavailable(employee);
					}
				}
			});
			alertBuilder.Show();
		}

		void HandleVoipCallUnavailable(ClEmployee employee)
		{
			var alertBuilder = new AlertDialog.Builder(this);
			alertBuilder.SetTitle("User Not Found");
			var dialogView = LayoutInflater.Inflate(Resource.Layout.prompt_dialog, null);
			var promptLbl = dialogView.FindViewById<TextView>(Resource.Id.prompt_dialog_text);
			promptLbl.Text = employee.EmailAddress + " hasn't downloaded Quavotix and can't receive calls. Send an invite chat message instead?";
			alertBuilder.SetView(dialogView);
			alertBuilder.SetPositiveButton("Ok", (s, ev) => {
				// The private conversation is created off the main thread first; the continuation
				// then gets it again, sends the download link, and opens the chat on the main
				// thread.
				ClTask.Run(() => {
					AppServices.InboxService.CreatePrivateConversation(employee);
				}).ContinueWith(t => {
					var conv = AppServices.InboxService.CreatePrivateConversation(employee);
					AppServices.InboxService.SendMessage(conv, "I would like to call you from Quavotix. Learn more & download it HERE " + ConnectionConsts.AppDownloadUri);
					StartAdhocChat( new List<ClEmployee>(){employee});
				}, AppServices.MainThreadScheduler);
			});
			alertBuilder.SetNegativeButton("Cancel", (s, ev) => {});
			alertBuilder.Show();
		}

		public void SetVoipViewModel(VoipViewModel vm)
		{
			// A non-null model replaces the shared one and shows the bar at once.
			if( vm != null )
			{
				VoipViewModel = vm;
				ShowVoipInfo();
			}
			else
			{
				// The bar is hidden first because HideVoipInfo reads the current model to detach
				// its handlers; after that, CallFinished runs and the model is cleared.
				HideVoipInfo();
				if( VoipViewModel != null )
				{
					VoipViewModel.CallFinished();
					VoipViewModel = null;
				}
			}
		}

		public VoipViewModel GetVoipViewModel()
		{
			return VoipViewModel;
		}

		protected void HandleInvite(List<ClEmployee> invitees)
		{
			// A failure is only logged; a success records the invited addresses.
			AppServices.DirectoryService.InviteAsync(invitees, "")
				.ContinueWith(t =>
					{
						if( t.IsFaulted )
						{
							AppServices.Log.Error(LogCategory.Connection, "AppServices.DirectoryService.InviteAsync Err: {0}", t.Exception);
						}
						else
						{
							HandleInviteSuccess(invitees);
						}
					}, AppServices.MainThreadScheduler);
		}

		void HandleInviteSuccess( List<ClEmployee> invitees )
		{
			// update invite list in settings
			var emails = from i in invitees where i.EmailAddress != null select i.EmailAddress;
			ClSettings.Instance.InvitedEmails.UnionWith(emails);
		}
	}
}
