/*
 * Runs the conference-call screen for one group. It reads launch arguments from the intent, binds
 * the layout's views and hands call logic to a VoipConferenceViewModel, whose state it then draws.
 * The view model's StateChanged, MetadataUpdated and NewConversationMessage events are subscribed
 * in OnStart and removed in OnStop, and their handlers move onto the UI thread before redrawing.
 * OnResume checks that the user is still a group member, may auto-start the call, and turns
 * ShowRinging into IsRinging. IsRinging decides whether starting means answering an incoming
 * conference or joining an outgoing one. Invites go through a contact picker whose result returns
 * in OnActivityResult and is sent to the view model asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using IxveZa;
using Quavotix.ViewModels;
using Android.Net;
using System.Timers;

namespace Quavotix.Android
{
	[Activity (Label = "ConfCallActivity", ScreenOrientation=ScreenOrientation.Portrait)]
	public class ConfCallActivity : BaseActivity
	{
		/// <summary>
		/// Payload the launching intent carries. OnCreate finishes the activity at once when it is
		/// missing or has no Group.
		/// </summary>
		public class ConfCallActivityArgs
		{
			public ClGroup Group;
			public VoipConference Conference;
			/// <summary>
			/// Copied into ShowRinging and passed to the view model constructor; OnResume converts
			/// it into IsRinging once.
			/// </summary>
			public bool ShowRinging;
			public bool AutoStartCall;
			public bool FromChatActivity;
		}

		/// <summary>
		/// Sent back to the caller through SetResult when the user rejects or leaves and wants the
		/// group chat; both places that build it set GotoChat to true.
		/// </summary>
		public class ConfCallActivityResult
		{
			public bool GotoChat;
			public ClGroup Group;
		}

		public enum ResultCode
		{
			/// <summary>
			/// Has the same value as the REQUEST_INCOMING_CONF_ACTIVITY request code.
			/// </summary>
			ConfCallIncomingAccept = REQUEST_INCOMING_CONF_ACTIVITY
		}
		ClGroup mGroup;

		VoipConferenceViewModel mViewModel;
		ListView mParticipantsView;
		ConfCallParticipantsSectionAdapter mParticipantsViewAdapter;
		TextView mStateText;
		Button mStartButton;
		bool mFromChatActivity;

		View mMuteButton;

		View mSpeakerButton;

		Button mHangupButton;

		View mChatButton;

		View mInviteButton;

		View mHeaderBackButton;

		Button mRejectButton;

		Button mRejectAndChatButton;

		Button mAnswerButton;

		View mIncomingCallButtonContainer;
		TextView mChatUnreadCountTextView;

		TextView mDinInfoTextView;
		/// <summary>
		/// Set in OnResume. Until then, HandleStateChanged and HandleMetadataUpdated ignore view
		/// model events.
		/// </summary>
		bool ViewLoaded = false;
		bool ShowRinging = false;
		/// <summary>
		/// While true, any view model state change closes the screen, and Back is blocked in the
		/// ConferenceInvited state. StartOrJoinCall clears it when it answers.
		/// </summary>
		bool IsRinging = false;
		bool AutoStartCall = false;

		System.Timers.Timer timer;
		/// <summary>
		/// Employee picked from the participant list. It is set before OpenContextMenu so
		/// OnCreateContextMenu can read it, and it is cleared after an item is chosen or the menu
		/// closes.
		/// </summary>
		ClEmployee mContextMenuEmployee;

		public ClGroup Group
		{
			get { return mGroup; }
		}

		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.ConfCall);

			// Without a group there is nothing to show, so the activity finishes before any view
			// lookup or view model creation.
			var args = Intent.GetObject<ConfCallActivityArgs> ();
			if (args == null || args.Group == null) {                            
				Finish ();
				return;
			}

			AppServices.TrackingService.View ("conf_call");

			mGroup = args.Group;
			mFromChatActivity = args.FromChatActivity;

			ShowRinging = args.ShowRinging;
			AutoStartCall = args.AutoStartCall;

			// Toolbar header setup
			SetupHeader (mGroup.GetDisplayName (), false, true);
			// Hidden at start; ToggleIncomingMode shows this line again in incoming mode and hides
			// the conference header instead.
			FindViewById<View> (Resource.Id.general_inner_header_label_line).Visibility = ViewStates.Gone;

			mStateText = FindViewById<TextView> (Resource.Id.conference_state);
			mStartButton = FindViewById<Button> (Resource.Id.conference_start);
			mStartButton.SetTypeface (TypefaceType.BoldCondensed);
			mStartButton.TextSize = 20;

			mMuteButton = FindViewById<View> (Resource.Id.video_call_mute);
			TextView muteLabel = FindViewById<TextView> (Resource.Id.video_call_mute_label);
			muteLabel.SetTypeface(TypefaceType.Regular);
			muteLabel.SetTextColor(Resources.GetColor(Resource.Color.ConfCall_Text));
			muteLabel.TextSize = 12;

			mSpeakerButton = FindViewById<View> (Resource.Id.video_call_speaker);
			TextView speakerLabel = FindViewById<TextView> (Resource.Id.video_call_speaker_label);
			speakerLabel.SetTypeface(TypefaceType.Regular);
			speakerLabel.SetTextColor(Resources.GetColor(Resource.Color.ConfCall_Text));
			speakerLabel.TextSize = 12;

			mInviteButton = FindViewById<View>(Resource.Id.video_call_invite);
			TextView inviteLabel = FindViewById<TextView> (Resource.Id.video_call_invite_label);
			inviteLabel.SetTypeface(TypefaceType.Regular);
			inviteLabel.SetTextColor(Resources.GetColor(Resource.Color.ConfCall_Text));
			inviteLabel.TextSize = 12;

			mHangupButton = FindViewById<Button> (Resource.Id.conference_hangup);
			mHangupButton.SetTypeface (TypefaceType.BoldCondensed);
			mHangupButton.TextSize = 20;

			mChatButton = FindViewById<View> (Resource.Id.general_inner_header_chat_button);
			mChatButton.SetBackgroundDrawable (Resources.GetDrawable (Resource.Drawable.chat_button));

			mChatUnreadCountTextView = FindViewById<TextView> (Resource.Id.conference_messages_count);


			mHeaderBackButton = FindViewById<View> (Resource.Id.general_inner_header_back_button);

			mDinInfoTextView = FindViewById<TextView> (Resource.Id.conference_din);
			mDinInfoTextView.SetTypeface (TypefaceType.Regular);
			mDinInfoTextView.SetTextColor (Resources.GetColor (Resource.Color.ConfCall_Text));
			mDinInfoTextView.TextSize = 11;

			mIncomingCallButtonContainer = FindViewById<View> (Resource.Id.conference_incoming_container);
			mRejectButton = FindViewById<Button> (Resource.Id.conference_reject);
			mRejectAndChatButton = FindViewById<Button> (Resource.Id.conference_reject_and_chat);
			mAnswerButton = FindViewById<Button> (Resource.Id.conference_answer);

			mParticipantsView = FindViewById<ListView> (Resource.Id.conference_participants);
			// The view model must exist before the adapter, which is built from it. ShowRinging
			// tells it whether the screen opened as a ringing invite.
			mViewModel = new VoipConferenceViewModel (mGroup, ShowRinging);

			mParticipantsViewAdapter = new ConfCallParticipantsSectionAdapter (this, mViewModel);
			mParticipantsView.Adapter = mParticipantsViewAdapter;
			// The add-participant row opens the invite picker. Another employee's row opens a
			// context menu for that employee. The user's own row and non-employee rows do nothing.
			mParticipantsViewAdapter.EntrySelected += (sender, e) => 
			{
				var selectedEntry = e.SelectedEntry;
				if(selectedEntry.EntryType == DirectoryEntryType.AddParticipantToCurrentCall)
				{
					OpenContactPickerForInvite();
				}
				else
				{
					var employeeEntry = selectedEntry as EmployeeDirectoryEntry;
					if(employeeEntry != null && !employeeEntry.Employee.IsSelf())
					{
						if(!(selectedEntry is EmployeeDirectoryEntry))
							return;

						mContextMenuEmployee = (selectedEntry as EmployeeDirectoryEntry).Employee;
						// Registration happens right before the menu opens and is undone in
						// OnContextItemSelected and OnContextMenuClosed, so the list has a context
						// menu only for this one selection.
						RegisterForContextMenu(mParticipantsView);
						OpenContextMenu(mParticipantsView);
					}
				}
			};

			mInviteButton.Click += HandleInviteButtonClicked;

			UpdateChatUnreadCount ();

			mStartButton.Click += HandleStartCallClick;
			mHeaderBackButton.Click += (sender, e) => 
			{
				Finish();
			};
			mChatButton.Click += HandleChatBtnClick;
			mHangupButton.Click += HandleHangupClick;
			mMuteButton.Click += (sender, e) => 
			{
				// Flips the call's mute flag, then UpdateCallControls reads it back so the
				// button's selected state matches the call.
				mViewModel.ActiveCall.MuteSound(!mViewModel.ActiveCall.IsMuted);
				UpdateCallControls(mViewModel.ActiveCall);

			};
			mSpeakerButton.Click += (sender, e) => 
			{
				// Audio routing is global to the platform. Speaker switches to receiver, and any
				// other route switches to speaker.
				if(PlatformStuff.Audio.Path == AudioPath.Speaker)
				{
					PlatformStuff.Audio.Path = AudioPath.Receiver;
				}
				else
				{
					PlatformStuff.Audio.Path = AudioPath.Speaker;
				}
				UpdateCallControls(mViewModel.ActiveCall);
			};

			var dinInfoLabel = FindViewById<TextView>(Resource.Id.conference_din);
			// Works only when the app has no active call. It dials the dial-in number directly
			// with ActionCall and appends the PIN after a comma, which dialers treat as a pause
			// before sending the digits, e.g. tel:<number>,1234.
			dinInfoLabel.Click += (sender, e) => {
				if(mViewModel.ActiveCall != null)
				{
					return;
				}
				var din = mViewModel.GetDinPin();

				var uri = global::Android.Net.Uri.Parse ("tel:" + din.DIN.GetPrettyPhoneNumber() + "," + din.PIN);

				var dialer = new Intent(Intent.ActionCall, uri);
				StartActivity(dialer);
			};

			mRejectButton.Click += HandleRejectClick;
			mRejectAndChatButton.Click += HandleRejectAndChatClick;
			mAnswerButton.Click += HandleAnswerClick;
		}

		public override bool OnContextItemSelected (IMenuItem item)
		{
			// The send-message item opens a chat with only the chosen employee. Any other item
			// starts a peer-to-peer call to that employee. The method returns true so the
			// selection counts as handled.
			base.OnContextItemSelected (item);

			UnregisterForContextMenu(mParticipantsView);

			if(mContextMenuEmployee != null)
			{
				if(item.ItemId == Resource.Id.employee_participant_dialog_menu_send_message)
				{
					var intent = new Intent(this, typeof(ChatActivity));
					intent.SetObject(new ChatActivity.ChatActivityArgs()
					{
						Participants = new List<ClEmployee>() { mContextMenuEmployee },
					});
					StartActivity(intent);
				}
				else
				{
					StartPeerToPeerConfCall(mContextMenuEmployee, false);
				}
			}
			// Cleared so a later menu cannot act on a stale employee.
			mContextMenuEmployee = null;
			return true;
		}

		public override void OnContextMenuClosed (IMenu menu)
		{
			base.OnContextMenuClosed (menu);
			// Also clears the employee and unregisters here, because the menu can close without
			// any item being chosen.
			mContextMenuEmployee = null;
			UnregisterForContextMenu(mParticipantsView);
		}

		public override void OnCreateContextMenu (IContextMenu menu, View v, IContextMenuContextMenuInfo menuInfo)
		{
			base.OnCreateContextMenu (menu, v, menuInfo);

			var inflater = MenuInflater;
			inflater.Inflate(Resource.Menu.employee_participant_dialog, menu);

			var item = menu.FindItem(Resource.Id.employee_participant_dialog_menu_send_message);
			item.SetTitle("Send Message");
			item.SetVisible(true);

			var callItem = menu.FindItem(Resource.Id.employee_participant_dialog_menu_call);
			callItem.SetVisible(true);
			// The call item is hidden for SMS-only or unconfirmed employees, and whenever the VoIP
			// service already reports a current call.
			if (mContextMenuEmployee.IsSmsOnlyUser() || !mContextMenuEmployee.IsConfirmed || AppServices.VoipService.GetCurrent () != null) {
				callItem.SetVisible(false);
			}

			menu.SetHeaderTitle(mContextMenuEmployee.GetDisplayName());
		}

		/// <summary>
		/// The view model may raise this off the UI thread. While ringing, any state change closes
		/// the screen instead of redrawing it.
		/// </summary>
		void HandleStateChanged (object sender, VoipConferenceViewModel.VoipConferenceStateChangeEventArgs e)
		{
			if (ViewLoaded) {
				RunOnUiThread (() => 
				{
					if(IsRinging)
					{
						Finish();
						return;
					}

					UpdateStateView();
					UpdateMetadataView();
				});
			}
		}

		void HandleMetadataUpdated (object sender, EventArgs e)
		{
			if (ViewLoaded) {
				RunOnUiThread (() => 
				{
					UpdateMetadataView ();
				});
			}
		}

		protected override void OnResume ()
		{
			base.OnResume ();

			ViewLoaded = true;
			// Membership is checked against the group freshly fetched by id, not the copy in the
			// intent. A non-member leaves the conference if it is connecting or in the call, and
			// the screen then finishes.
			var group = AppServices.DirectoryService.GetGroup(mGroup.Id);
			var manager = new GroupManager (group);
			if (manager.IsMember (AppServices.DirectoryService.GetSelf ())) {
				// update my view
				UpdateView ();
			} else {
				// close my activity.
				switch (mViewModel.GetConferenceState ()) {
				// These are the same two states in which hangup calls LeaveConference, the ones
				// treated as being in the call.
				case VoipConferenceViewModel.State.ConferenceEnding:
				case VoipConferenceViewModel.State.CallConnecting:
					mViewModel.LeaveConference ();
					break;
				default:
					break;
				}
				Finish ();
			}

			MarkAsReadForInitialLoading();

			// The flag is consumed here so a later resume does not start the call again.
			if (AutoStartCall) {
				AutoStartCall = false;
				StartOrJoinCall ();
			}

			// This runs after the auto-start, so with both flags set the auto-start goes through
			// JoinConferenceOutgoing and IsRinging becomes true only afterwards. UpdateView above
			// still sees ShowRinging as true on the first resume.
			if(ShowRinging)
			{
				ShowRinging = false;
				IsRinging = true;
			}
		}



		/// <summary>
		/// Marks the group conversation as seen up to its last message. This happens only when that
		/// message is a group-creation system message and there is no reader info or the unread
		/// count is non-zero.
		/// </summary>
		private void MarkAsReadForInitialLoading()
		{
			GroupConversation convo = AppServices.InboxService.CreateGroupConversation(mGroup);
			if (convo != null && convo.LastMessage != null && SystemGroupMessage.IsCreateType(convo.LastMessage))
			{
				if (convo.ReaderInfo == null || convo.ReaderInfo.NumUnread != 0)
				{
					AppServices.InboxService.SetDateSeenAsync(convo, convo.LastMessage.DateSent);
				}
			}
		}

		/// <summary>
		/// Applied in the invited, incoming and connecting states so the screen can appear over the
		/// lock screen and wake the display; ClearWindowFlags removes the same three flags in the
		/// other states.
		/// </summary>
		void SetWindowFlags() {
			// Show over the lock screen and turn the screen on
			Window.AddFlags (WindowManagerFlags.ShowWhenLocked |
			                WindowManagerFlags.TurnScreenOn |
			                WindowManagerFlags.DismissKeyguard);
		}

		void ClearWindowFlags() {
			Window.ClearFlags (WindowManagerFlags.ShowWhenLocked |
			                  WindowManagerFlags.TurnScreenOn |
			                  WindowManagerFlags.DismissKeyguard);
		}

		/// <summary>
		/// The tracked state is read before joining, so the event records what the user saw when
		/// pressing the button.
		/// </summary>
		void HandleStartCallClick (object sender, EventArgs e)
		{
			// track whether this was for joining an active adhoc conf call, or starting a new one
			var currState = mViewModel.GetConferenceState ();
			AppServices.TrackingService.Event (
				"confcall_adhoc_joined",
				new Segment.Model.Properties () {
					{ "CallState", currState.ToString() },
				}
			);

			StartOrJoinCall ();
		}

		/// <summary>
		/// Reads mViewModel.ActiveCall right after the join to create the persistent notification,
		/// so either join path must leave an active call in place.
		/// </summary>
		void StartOrJoinCall()
		{
			if (IsRinging) {
				IsRinging = false;
				mViewModel.JoinConferenceIncoming ();
			} else {
				mViewModel.JoinConferenceOutgoing (false);
			}
			CreatePersistentNotif (mViewModel.ActiveCall.VoipCall);
			UpdateView ();
		}

		/// <summary>
		/// The picker excludes the user and pre-selects current members, which cannot be
		/// unselected. The request code is what OnActivityResult matches.
		/// </summary>
		void OpenContactPickerForInvite()
		{
			var intent = new Intent(this, typeof(ContactPickerActivity));

			var self = AppServices.DirectoryService.GetSelf ();
			var excludes = new List<ClEmployee> () { self };
			var groupManager = new GroupManager (mGroup);
			intent.SetObject(new ContactPickerActivity.ContactPickerActivityArgs()
				{
					ExcludeList = excludes,
					PreSelectedList = groupManager.Members.ToList(),
					CanChangePreselected = false,
					PickerTitle = "Invite to Conference",
					DoneButtonText = "Invite",
				});
			// The request code must match the check in OnActivityResult.
			StartActivityForResult(intent, REQUEST_INVITE_TO_CONF);
		}

		/// <summary>
		/// Returns the go-to-chat result without calling LeaveConference, unlike
		/// HandleRejectAndChatClick.
		/// </summary>
		void HandleLeaveAndGotoChatClick(object sender, EventArgs e)
		{
			var intent = new Intent ();

			intent.SetObject (new ConfCallActivityResult () {
				GotoChat = true,
				Group = mGroup
			});


			SetResult(Result.Ok, intent);
			Finish();
		}

		void HandleChatBtnClick (object sender, EventArgs e)
		{
			// When the screen was opened from the chat, finishing returns to that chat instead of
			// stacking another one.
			if (mFromChatActivity) {
				Finish ();
			} else {
				GroupConversation conv = AppServices.InboxService.CreateGroupConversation (mGroup);
				var intent = new Intent (this, typeof(ChatActivity));
				intent.SetObject (new ChatActivity.ChatActivityArgs () {
					Conversation = conv,
					FromVoipActivity = true
				});
				StartActivity (intent);
			}
		}

		/// <summary>
		/// With a dead persistent connection, hangup ends the other VoIP call. In ConferenceEnding
		/// or CallConnecting it leaves the conference. Any other state only redraws.
		/// </summary>
		void HandleHangupClick (object sender, EventArgs e)
		{
			var state = mViewModel.GetConferenceState ();
			if (state == VoipConferenceViewModel.State.PersistentConnectionDead) {
				AppServices.TrackingService.Event (
					"confcall_adhoc_hangup_busy",
					new Segment.Model.Properties () {
						{ "CallState", state.ToString() },
					}
				);

				mViewModel.HangupOtherVoipCall ();
			} else if (state == VoipConferenceViewModel.State.ConferenceEnding ||
			    state == VoipConferenceViewModel.State.CallConnecting) {
				AppServices.TrackingService.Event (
					"confcall_adhoc_hangup",
					new Segment.Model.Properties () {
						{ "CallState", state.ToString() },
					}
				);

				mViewModel.LeaveConference ();
			}
			UpdateView ();
		}


		/// <summary>
		/// Ignored unless the view model has an active call. Otherwise it acts like the start
		/// button, including tracking, and answers because IsRinging is normally set.
		/// </summary>
		void HandleAnswerClick (object sender, EventArgs e)
		{
			if(!mViewModel.HaveActiveCall)
			{
				return;
			}
			HandleStartCallClick(sender, e);
		}

		/// <summary>
		/// Leaves the conference first, then tells the caller to open the group chat.
		/// </summary>
		void HandleRejectAndChatClick (object sender, EventArgs e)
		{
			mViewModel.LeaveConference();

			var intent = new Intent ();

			intent.SetObject (new ConfCallActivityResult () {
				GotoChat = true,
				Group = mGroup
			});


			SetResult(Result.Ok, intent);
			Finish();
		}


		void HandleRejectClick (object sender, EventArgs e)
		{
			mViewModel.LeaveConference ();
			Finish ();
		}

		void HandleInviteButtonClicked (object sender, EventArgs e)
		{
			OpenContactPickerForInvite ();
		}

		void HandleNewConversationMessage (object sender, EventArgs e)
		{
			UpdateChatUnreadCount ();
		}

		/// <summary>
		/// A null unread count shows "!", a positive count shows the number, and zero hides the
		/// badge. The work runs on the UI thread because it is also called from a view model event.
		/// </summary>
		void UpdateChatUnreadCount ()
		{
			RunOnUiThread (() => 
			{
				MarkAsReadForInitialLoading ();
				if (mViewModel.UnreadCount == null) {
					mChatUnreadCountTextView.Text = "!";
					mChatUnreadCountTextView.Visibility = ViewStates.Visible;
				} else if (mViewModel.UnreadCount.Value > 0) {
					mChatUnreadCountTextView.Text = mViewModel.UnreadCount.ToString ();
					mChatUnreadCountTextView.Visibility = ViewStates.Visible;
				} else {
					mChatUnreadCountTextView.Visibility = ViewStates.Gone;
				}
			});
		}

		void UpdateView ()
		{
			UpdateStateView ();
			UpdateMetadataView ();
		}

		/// <summary>
		/// Applies the default colour and view-model text first, then adjusts colour, controls and
		/// window flags by state. States not listed keep only the defaults.
		/// </summary>
		void UpdateStateView ()
		{
			var currState = mViewModel.GetConferenceState ();

			// not sure if we need to make call to BL
			mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Default));
			mStateText.Text = mViewModel.GetConferenceStateText ();
			mStartButton.Text = mViewModel.GetActionButtonText ();

			// we still need the isRinging member variable
			ToggleIncomingMode (ShowRinging || IsRinging);

			// The IncomingCall case forces incoming mode on even when neither ringing flag is set.
			switch (currState) {
			case VoipConferenceViewModel.State.PersistentConnectionDead:
				mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Error));
				ShowCallControls (true); // we can hang up while persistent connection is dead
				ClearWindowFlags ();
				break;
			case VoipConferenceViewModel.State.GoodToGo:
				mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Normal));
				ShowCallControls (false);
				ClearWindowFlags ();
				break;
			case VoipConferenceViewModel.State.IncomingCall:
				mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Normal));
				ShowCallControls (false); // show ANSWER
				ToggleIncomingMode (true);
				SetWindowFlags ();
				break;
			case VoipConferenceViewModel.State.ConferenceInvited:
				mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Normal));
				ShowCallControls (false); // show JOIN
				ToggleIncomingMode (ShowRinging || IsRinging);
				SetWindowFlags ();
				break;
			case VoipConferenceViewModel.State.CallConnecting:
			case VoipConferenceViewModel.State.ConferenceEnding:
				// In these states the buttons follow the actual call state; a null ActiveCall
				// shows "Ended" with the controls off.
				mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Normal));
				//if conference is currently in a call that has ended, then
				// we want to turn on the call controls but disable them
				UpdateCallControls (mViewModel.ActiveCall);
				SetWindowFlags ();
				break;
			case VoipConferenceViewModel.State.CurrentlyInAnotherVoipCall:
				mStateText.SetBackgroundColor (Resources.GetColor (Resource.Color.ConfCall_StateText_Normal));
				ShowCallControls (false); // show JOIN
				ClearWindowFlags ();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Reloads the entries and hands the adapter a new list each time, then refreshes the
		/// dial-in text.
		/// </summary>
		void UpdateMetadataView () {
			mViewModel.LoadEntries ();
			mParticipantsViewAdapter.loadData(mViewModel.Sections.ToList());
			UpdateDinPin ();
		}

		/// <summary>
		/// Incoming mode hides start and hangup and shows answer/reject. Leaving it does not bring
		/// those buttons back; ShowCallControls or UpdateCallControls, called later in most states,
		/// set them.
		/// </summary>
		void ToggleIncomingMode(bool incoming)
		{
			if (incoming) {
				mIncomingCallButtonContainer.Visibility = ViewStates.Visible;
				mHangupButton.Visibility = ViewStates.Gone;
				mStartButton.Visibility = ViewStates.Gone;
				// hide the in order to show FM
				FindViewById<View> (Resource.Id.general_inner_header_label_line).Visibility = ViewStates.Visible;
				FindViewById<View> (Resource.Id.conf_call_header).Visibility = ViewStates.Gone;
			} else {
				mIncomingCallButtonContainer.Visibility = ViewStates.Gone;
				FindViewById<View> (Resource.Id.general_inner_header_label_line).Visibility = ViewStates.Gone;
				FindViewById<View> (Resource.Id.conf_call_header).Visibility = ViewStates.Visible;
			}
		}

		void UpdateDinPin () {
			var dinPin = mViewModel.GetDinPin ();
			TextView dinPinText = FindViewById<TextView>(Resource.Id.conference_din);
			dinPinText.Text = dinPin.ToString();
		}

		/// <summary>
		/// Hiding also clears the selected state of mute and speaker, so no stale highlight stays
		/// on disabled buttons.
		/// </summary>
		void ShowCallControls (bool show) {
			if (show) {
				mMuteButton.Enabled = true;
				mSpeakerButton.Enabled = true;

				mHangupButton.Visibility = ViewStates.Visible;
				mStartButton.Visibility = ViewStates.Gone;
			} else {
				mMuteButton.Enabled = false;
				mMuteButton.Selected = false;
				mSpeakerButton.Enabled = false;
				mSpeakerButton.Selected = false;

				mHangupButton.Visibility = ViewStates.Gone;
				mStartButton.Visibility = ViewStates.Visible;
			}
		}

		/// <summary>
		/// A null call or an ended call stops any timer and restores the start button. Incoming
		/// relabels start as "Answer". Routing, connecting, ringing and in-call show hangup with a
		/// matching status text.
		/// </summary>
		void UpdateCallControls(VoipConferenceCall activeCall) {
			if (activeCall == null) {
				mStateText.Text = "Ended";
				if(timer != null)
				{
					timer.Stop();
					timer = null;
				}
				ShowCallControls (false);
				return;
			}
			mMuteButton.Selected = mViewModel.ActiveCall.IsMuted;
			mSpeakerButton.Selected = PlatformStuff.Audio.Path == AudioPath.Speaker;

			mStartButton.Enabled = true;

			var callState = activeCall.CurrentState;
			if(callState == VoipCallState.Incoming)
			{
				mStateText.Text = "Incoming call";
				ShowCallControls(false);
				mStartButton.Text = "Answer";
			}
			else if(callState == VoipCallState.Routing
				|| callState == VoipCallState.Connecting
				|| callState == VoipCallState.Ringing
				|| callState == VoipCallState.Incall)
			{
				ShowCallControls(true);
				if(callState == VoipCallState.Connecting)
				{
					mStateText.Text = "Connecting...";
				}
				else if(callState == VoipCallState.Ringing)
				{
					mStateText.Text = "Ringing...";
				}
				else if(callState == VoipCallState.Incall)
				{
					mStateText.Text = "Conference call joined";
				}
				else if(callState == VoipCallState.Routing)
				{
					mStateText.Text = "Routing...";
				}
			}
			else if(callState.IsEnded())
			{
				mStateText.Text = "Ended";
				if(timer != null)
				{
					timer.Stop();
					timer = null;
				}
				ShowCallControls (false);
			}
		}

		/// <summary>
		/// Selected employees win over groups, and only the first selected group's members are
		/// used. Current members are then removed, e.g. picking A and B where A is already a member
		/// invites only B.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (requestCode == REQUEST_INVITE_TO_CONF) {
				if (resultCode == Result.Ok) {
					var result = data.GetObject<ContactPickerActivity.ContactPickerActivityResult> ();
					var invitees = new List<ClEmployee> ();

					if (result.SelectedEmployees != null && result.SelectedEmployees.Count > 0) {
						invitees.AddRange (result.SelectedEmployees);
					} else if (result.SelectedGroups != null && result.SelectedGroups.Count > 0) {
						var manager = new GroupManager (result.SelectedGroups [0], AppServices.DirectoryService);
						invitees.AddRange (manager.Members);
					}

					var groupManager = new GroupManager (mGroup);
					var confMembers = groupManager.Members.ToList ();
					foreach (var member in confMembers) {
						invitees.Remove (member);
					}

					InviteParticipants (invitees);
				}
			} else {
				base.OnActivityResult (requestCode, resultCode, data);
			}
		}

		/// <summary>
		/// Shows a progress prompt. The view model's callback dismisses it and refreshes the list
		/// on the UI thread. A thrown exception dismisses it and shows a centred toast with the
		/// message.
		/// </summary>
		async void InviteParticipants (List<ClEmployee> invitees)
		{
			ShowDialogPrompt ("Inviting to Conference Call");
			try {
				await mViewModel.AddParticipants (invitees, true, () => RunOnUiThread (() => {
					DismissDialogPrompt ();
					UpdateMetadataView ();
				}));
			} catch (Exception e) {
				DismissDialogPrompt ();
				var toast = Toast.MakeText (this, "Invite Failed: " + e.Message, ToastLength.Long);
				toast.SetGravity (GravityFlags.Center, 0, 0);
				toast.Show ();
			}
		}

		public override void OnBackPressed ()
		{
			var state = mViewModel.GetConferenceState ();

			// don't allow going back to the conv chat window
			if(IsRinging && state == VoipConferenceViewModel.State.ConferenceInvited) {
				return;
			}
			base.OnBackPressed ();
		}

		protected override void OnStart ()
		{
			base.OnStart ();
			// Handlers are attached before Init so events raised during Init are not lost, though
			// they redraw only once ViewLoaded is set in OnResume.
			mViewModel.StateChanged += HandleStateChanged;
			mViewModel.MetadataUpdated += HandleMetadataUpdated;
			mViewModel.NewConversationMessage += HandleNewConversationMessage;
			mViewModel.Init ();
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			// Mirrors OnStart so a stopped activity holds no handlers on the view model; the
			// conversation is marked read once more on the way out.
			mViewModel.StateChanged -= HandleStateChanged;
			mViewModel.MetadataUpdated -= HandleMetadataUpdated;
			mViewModel.NewConversationMessage -= HandleNewConversationMessage;
			mViewModel.DeInit ();
			MarkAsReadForInitialLoading();
		}
	}
}
