/*
 * Shows one chat conversation, either private with a single peer or with a group, and keeps it
 * live. OnCreate reads the intent arguments and gets the conversation in one of three ways: it
 * uses the one passed in, creates a private one, or builds an ad hoc group with its conversation.
 * The last two finish asynchronously, and all three end in loadChat. loadChat builds the header
 * and subscribes to inbox events. It shows cached messages at once and then fetches newer ones.
 * Presence, conference and inbox events update the shared fields mConversation, mPeer, mGroup and
 * mParticipants, and OnDestroy removes the service event subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using IxveZa;

using Android.Graphics;


namespace Quavotix.Android
{
	/// <summary>
	/// The soft keyboard starts hidden when the screen opens; the title bar is removed separately
	/// in OnCreate.
	/// </summary>
	[Activity(Label = "ChatActivity",WindowSoftInputMode=SoftInput.StateAlwaysHidden)]			
	public class ChatActivity : BaseActivity
	{

		/// <summary>
		/// Intent payload for this screen. At least one of Conversation and Participants must be
		/// set, or OnCreate throws. FromVoipActivity makes both call buttons finish back to the
		/// call screen instead of starting a call.
		/// </summary>
		public class ChatActivityArgs
		{
			public Conversation Conversation;
			public List<ClEmployee> Participants;
			public bool FromVoipActivity;
		}

		/// <summary>
		/// Null while a private or group conversation is still being created;
		/// HandleConversationListRefresh later replaces it with the inbox's newer copy.
		/// </summary>
		public Conversation mConversation;

		/// <summary>
		/// Presence location built from the conversation and used for SetLocation and typing
		/// signals; null until a conversation exists.
		/// </summary>
		private IAppLocation mLocation;

		/// <summary>
		/// Starts as the passed-in participants; loadParticipants later rebuilds it from the
		/// conversation itself.
		/// </summary>
		private List<ClEmployee> mParticipants;

		/// <summary>
		/// A non-null peer puts the header into solo mode; otherwise the screen works in group
		/// mode.
		/// </summary>
		ClEmployee mPeer = null;
		ClGroup mGroup = null;
		/// <summary>
		/// Passed negated as the third SetupHeader argument in OnResume.
		/// </summary>
		bool infoTabDown = true;

		public ListView lv;

		private ChatAdapter adap;
		private GroupManager mGroupManager;

		/// <summary>
		/// Date of the first list item recorded by the previous page load. If the next call finds
		/// the same date, that page added nothing before it, so paging stops.
		/// </summary>
		private DateTime last_time_queried;

		/// <summary>
		/// Set while a page of older messages is loading so that overlapping requests are skipped.
		/// </summary>
		private bool loadingMoreChats = false;

		private bool mFromVoipActivity;

		/// <summary>
		/// Ticks once a second while a group conference runs and updates its elapsed time; null
		/// when none is running.
		/// </summary>
		private System.Timers.Timer timer;
		
		View mPresenceDot;
		
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);
			
			RequestWindowFeature(WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.chat);	

			// A missing payload closes the screen before any view or service is touched.
			var args = Intent.GetObject<ChatActivityArgs> ();
			if (args == null) {
				Finish ();
				return;
			}
			mFromVoipActivity = args.FromVoipActivity;
			if (args.Conversation != null) {
				mConversation = args.Conversation;
			}
			if (args.Participants != null) {
				mParticipants = args.Participants;
				// Exactly one participant is treated as a private peer; two or more lead to an ad
				// hoc group below.
				if (mParticipants.Count == 1) {
					mPeer = mParticipants [0];
				}
			}
			
			// The list and adapter are wired once; every message load goes through adap.loadData.
			if (lv == null || adap == null)
			{
				lv = FindViewById<ListView> (Resource.Id.listView);
				adap = new ChatAdapter(this);
				lv.Adapter = adap;
				lv.ItemClick += HandleChatMessageClicked;
			}
			
			mPresenceDot = FindViewById<View>(Resource.Id.chatPresenceDot);
			
			if (mConversation == null) {
				Log.Verbose ("QUAVOTIX", "ChatActivity::OnCreate() mConversation is null");
				if (mPeer == null) {
					Log.Verbose ("QUAVOTIX", "ChatActivity::OnCreate() mPeer is null");
					if (mParticipants == null) {
						throw new Exception ("Invalid args for ChatActivity. No Conversation nor Participants were passed in.");
					}
					// loadChat runs only after the group and its conversation exist, and the
					// location is set from that conversation first, as for a single peer.
					CreateAdhocGroup(()=>{
						mLocation = new ConversationLocation(mConversation);
						AppServices.PresenceService.SetLocation(mLocation);
						loadChat();
					});
				}
				else {
					Log.Verbose ("QUAVOTIX", "ChatActivity::OnCreate() mPeer is NOT null");
					// there is no known conversation for this user - create one
					ClTask.Run<Conversation> (() => {
						return AppServices.InboxService.CreatePrivateConversation(mPeer);
					}).ContinueWith(t => {
						if (t.IsFaulted) {
							Log.Error("QUAVOTIX", "ChatActivity ERROR creating new account:" + t.Exception);
							return;
						}
						mConversation = t.Result;
						mLocation = new ConversationLocation(mConversation);
						AppServices.PresenceService.SetLocation(mLocation);
						loadChat();
					}, AppServices.MainThreadScheduler);
				}
			}
			else {
				// The location is not registered here; OnResume, which runs after OnCreate, passes
				// it to the presence service.
				mLocation = new ConversationLocation(mConversation);
				Log.Verbose ("QUAVOTIX", "ChatActivity::OnCreate() mConversation is NOT null");
				if (mConversation.ConversationType == ConversationType.Group) {
					mGroup = AppServices.DirectoryService.GetGroup(((GroupConversation)mConversation).GroupId);
					mGroupManager = new GroupManager(mGroup);
				}
				else if (mConversation.ConversationType == ConversationType.Private) {
					mPeer = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(((PrivateConversation)mConversation).PeerId);
				}
				loadChat();
			}
			
			// Each keystroke signals typing; the send button later signals that typing stopped.
			FindViewById<EditText>(Resource.Id.new_chat_text).TextChanged += (sender, e) => {
				AppServices.PresenceService.SignalTyping(mLocation,true);
			};
				
			
			

			Button btn = FindViewById<Button> (Resource.Id.chatsend_button);
			btn.SetTextColor (Resources.GetColor(Resource.Color.mid_grey));
			btn.SetTypeface(TypefaceType.BoldCondensed);
			btn.SetBackgroundDrawable (Resources.GetDrawable (Resource.Drawable.chat_send_btn_stateful));
			btn.Enabled = true;
			// The input is cleared only when SendMessage succeeds, so the text stays for a retry
			// after a failure.
			btn.Click += (sender, e) =>
			{
				
				var text = FindViewById<EditText>(Resource.Id.new_chat_text).Text;
				global::Android.Util.Log.Debug("QUAVOTIX","SendMessage():" + text);
				if(!string.IsNullOrEmpty(text))
				{
					if (SendMessage(text.Trim()))
					{
						FindViewById<EditText>(Resource.Id.new_chat_text).Text = "";	
					}
				}
				AppServices.PresenceService.SignalTyping(mLocation,false);
			};
			
			// Removed again in OnDestroy.
			AppServices.PresenceService.EmployeeUpdate += HandleEmployeePresenceUpdate;
			

		}
		
		/// <summary>
		/// Tapping someone else's message opens a private chat with its author. Nothing happens for
		/// system conference messages, for your own messages, or when the author is already this
		/// chat's peer.
		/// </summary>
		void HandleChatMessageClicked (object sender, AdapterView.ItemClickEventArgs e)
		{
			var msg=adap.items[e.Position];
			if (SystemConfMessage.IsType(msg)) {
			}
			else {
				var authorEmployee = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(msg.AuthorId);
				
				if (authorEmployee != null) {
					var selfEmployee=AppServices.DirectoryService.GetSelf();
					if (authorEmployee.Id!=selfEmployee.Id) {
						if (mPeer==null || mPeer.Id!=authorEmployee.Id) {
							var participants=new List<ClEmployee>();
							participants.Add(authorEmployee);
							StartAdhocChat(participants);
						}
					}
					
				}
			}
		}
		
		/// <summary>
		/// Presence events are handled through RunOnUiThread before views change. The dot follows
		/// only the peer, but any participant in the update redraws the list.
		/// </summary>
		void HandleEmployeePresenceUpdate (object sender, EmployeeUpdateEventArgs e)
		{
			if (mPeer!=null && e.Employees.Contains(mPeer) && mPresenceDot!=null) {
				RunOnUiThread(() => {
					mPresenceDot.UpdateWithPresence(mPeer);
				});
			}
			
			
			var intersection=e.Employees.Intersect(mParticipants);
			if (intersection.Count()>0 && adap!=null) {
				RunOnUiThread(() => {
					adap.NotifyDataSetChanged();
				});
			}
		}
		
		/// <summary>
		/// mPeer decides the layout. In solo mode, the title opens the profile and the header
		/// starts a call. In group mode, the title opens group editing and the header opens the
		/// conference screen.
		/// </summary>
		private void SetupHeaderUI ()
		{
			var header = FindViewById<View>(Resource.Id.header);
			
			header.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.chat_top_left_selector));
			
			var soloHeadingUI=FindViewById<RelativeLayout>(Resource.Id.soloHeading);
			var groupHeadingUI=FindViewById<RelativeLayout>(Resource.Id.groupHeading);
			
			var titleText=FindViewById<TextView>(Resource.Id.chat_title);
			titleText.SetTypeface(TypefaceType.BoldCondensed);
			titleText.SetTextColor(titleText.Resources.GetColor(Resource.Color.light_blue));
			titleText.TextSize=16;
			titleText.Text = mPeer != null ? mPeer.GetDisplayName() : mGroup.GetDisplayName(mGroupManager);
			titleText.Click += (sender, e) => {
				if (mPeer!=null) {
					ProfileButtonPressed(sender);
				}
				else {
					HandleEditGroupClick(GroupActivity.GroupActivityMode.Default);
				}
			};
			
			if (mPeer!=null) {
				// SOLO MODE
				header.Click+= (sender, e) => {
					CallButtonPressed (sender);
				};
				
				soloHeadingUI.Visibility=ViewStates.Visible;
				groupHeadingUI.Visibility=ViewStates.Gone;
				
				var soloHeadingText=FindViewById<TextView>(Resource.Id.chatSoloHeadingText);
				bool unused;
				// Solo mode ignores the banner's active flag.
				soloHeadingText.Text=mConversation.GetBannerText(out unused);
			}
			else {
				// GROUP MODE
				header.Click+= (sender, e) => {
					ConfCallButtonPressed (sender);
				};
				
				soloHeadingUI.Visibility=ViewStates.Gone;
				groupHeadingUI.Visibility=ViewStates.Visible;
				
				var groupConfText=FindViewById<TextView>(Resource.Id.chat_ongoingconf);
				bool isActive;
				// The active flag picks the ongoing or the scheduled conference colour.
				groupConfText.Text=mConversation.GetBannerText(out isActive);
				if (isActive) {
					groupConfText.SetBackgroundColor(Resources.GetColor(Resource.Color.chat_ongoinggroupconf));
				}
				else {
					groupConfText.SetBackgroundColor(Resources.GetColor(Resource.Color.chat_scheduledgroupconf));
				}
				
				var conf=mConversation.GetLastConference();
				if (conf!=null) {
					UpdateConferenceInfo(conf);
				}
				
				// Removed before it is added, so each header setup leaves one subscription, and
				// removed again in OnDestroy.
				AppServices.InboxService.ConferenceUpdate-=HandleConferenceUpdate;
				AppServices.InboxService.ConferenceUpdate+=HandleConferenceUpdate;
			}
		}
		
		/// <summary>
		/// Subscribed only from the group branch of SetupHeaderUI; events for other groups are
		/// ignored.
		/// </summary>
		void HandleConferenceUpdate (object sender, VoipConferenceChangeEventArgs e)
		{
			if (e.ConferenceEvent.Conference.GroupId==mGroup.Id) {
				RunOnUiThread (() => {
					UpdateConferenceInfo(e.ConferenceEvent.Conference);
				});
			}
		}
		
		/// <summary>
		/// A terminated conference hides the bar and stops the timer. Any other state shows the bar
		/// and starts the timer if it is not already running.
		/// </summary>
		private void UpdateConferenceInfo(VoipConference conf) 
		{
			var containerUI=FindViewById<View>(Resource.Id.chat_ongoingconf_container);
			var timeUI=FindViewById<TextView>(Resource.Id.chat_ongoingconf_time);
			
			if (conf.State==VoipConferenceState.Terminated) {
				containerUI.Visibility=ViewStates.Gone;
				if (timer!=null) {
					timer.Stop();
					timer=null;
				}
			}
			else {
				containerUI.Visibility=ViewStates.Visible;
				
				if (timer==null) {
					timer=new System.Timers.Timer(1000);
					// System.Timers.Timer raises Elapsed on a pool thread, so view changes go
					// through RunOnUiThread. Each tick rereads the conversation's last conference
					// instead of using conf, so the timer stops itself once the latest conference
					// ends.
					timer.Elapsed+= (sender, e) => {
						var conference=mConversation.GetLastConference();
						if (conference!=null && conference.State!=VoipConferenceState.Terminated) {
							RunOnUiThread(()=>{
								// A conference that started 1 h 5 min 9 s ago shows "01:05:09".
								var ts=DateTime.UtcNow.Subtract(conference.StartTime);
								timeUI.Text=ts.ToString(@"hh\:mm\:ss");
							});
						}
						else {
							timer.Stop();
							timer=null;
							RunOnUiThread(()=>{
								containerUI.Visibility=ViewStates.Gone;
							});
						}
					};
					// Set at once so the text is current before the first tick a second later.
					timeUI.Text=DateTime.UtcNow.Subtract(conf.StartTime).ToString(@"hh\:mm\:ss");
					
					timer.Start();
				}
			}	
		}	
		
		/// <summary>
		/// When this screen was opened from the call screen, finishing returns to that call instead
		/// of starting a second one.
		/// </summary>
		private void CallButtonPressed(object sender, EventArgs e=null)
		{
			if (mFromVoipActivity) {
				Finish();
				return;
			}
			
			StartPeerToPeerConfCall(mPeer,true);	
		}
		
		private void ProfileButtonPressed(object sender, EventArgs e=null)
		{
			var intent = new Intent(this, typeof(UserProfileActivity));
			intent.SetObject(new UserProfileActivity.UserProfileActivityArgs() { Employee = mPeer});
			StartActivity(intent);	
		}
		
		private void PstnButtonPressed(object sender, EventArgs e=null)
		{
			// ActionCall dials the peer's number directly, without showing a dialer first.
			var intent=new Intent(Intent.ActionCall);			
			intent.SetData(global::Android.Net.Uri.Parse (mPeer.PhoneNumber.GetDialPhoneUrl()));
			StartActivity (intent);	
		}
		
		private void ConfCallButtonPressed(object sender, EventArgs e=null)
		{
			if (mFromVoipActivity) {
				Finish();
				return;
			}
			
			var intent = new Intent(this, typeof(ConfCallActivity));
			intent.SetObject(new ConfCallActivity.ConfCallActivityArgs() { Group = mGroup, FromChatActivity = true });
			StartActivity (intent);
		}
		
		void MockVoipIncomingCallPressed (object sender, EventArgs e=null)
		{
		}
		
		/// <summary>
		/// The chooser lists only apps that handle the rfc822 type. If no app matches, the
		/// exception is swallowed and nothing opens.
		/// </summary>
		private void MailButtonPressed(object sender, EventArgs e=null)
		{
			var email = new Intent (Intent.ActionSend);
            email.SetType("message/rfc822");
            email.PutExtra(Intent.ExtraEmail, new string[]{ mPeer.EmailAddress });
			try {
     			StartActivity(Intent.CreateChooser(email, "Send mail..."));
			}
			catch (global::Android.Content.ActivityNotFoundException) {
				// no email activity
			}
		}
		
		/// <summary>
		/// Each resume registers this conversation as the presence location again; until the
		/// conversation exists, the creation callbacks do this instead.
		/// </summary>
		protected override void OnResume ()
		{
			base.OnResume ();
			
			if (mLocation!=null) {
				AppServices.PresenceService.SetLocation(mLocation);
			}
			
			if (mConversation is PrivateConversation)
			{
				// update peer data, since the user may have been unconfirmed and was
				// then queried and got confirmed
				var peerId = (mConversation as PrivateConversation).PeerId;
				mPeer = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(peerId);

				SetupHeader(mPeer.GetDisplayName(),true,!infoTabDown);
				mPresenceDot.UpdateWithPresence(mPeer);
			}	
		}

		/// <summary>
		/// Leaving the screen marks everything shown as seen.
		/// </summary>
		protected override void OnPause()
		{
			MarkConversationAsRead ();
			base.OnPause ();
		}
		
		/// <summary>
		/// AppServices events hold references to these handlers; without removal, a destroyed
		/// activity would keep receiving events and touching its views.
		/// </summary>
		protected override void OnDestroy ()
		{
			AppServices.PresenceService.EmployeeUpdate -= HandleEmployeePresenceUpdate;
			
			// dispose GUI handlers
			AppServices.InboxService.Refresh -= HandleConversationListRefresh;	
			AppServices.InboxService.NewMessages -= HandleNewMessages;	
			AppServices.InboxService.ConferenceUpdate -= HandleConferenceUpdate;
			
			base.OnDestroy ();
		}
		

		/// <summary>
		/// A fresh GroupManager is kept in the field so OnActivityResult can refresh it after the
		/// edit.
		/// </summary>
		private void HandleEditGroupClick (GroupActivity.GroupActivityMode mode) {
			mGroupManager=new GroupManager(mGroup);
			var intent = new Intent(this, typeof(GroupActivity));
			intent.SetObject(new GroupActivity.GroupActivityArgs() { GroupManager= mGroupManager, Mode=mode});
			// The request code is matched in OnActivityResult to tell group edits from the call
			// screen's result.
			StartActivityForResult (intent, REQUEST_GROUP_EDIT);
		}
		
		/// <summary>
		/// A group edit that returns Ok with Left set closes the chat, and members and title are
		/// refreshed for any edit. A call-screen result with GotoChat opens a private chat with
		/// that peer unless it is already the current one.
		/// </summary>
		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			if (requestCode==REQUEST_GROUP_EDIT) {
				// done editing group
				if (resultCode==Result.Ok) {
					var result = data.GetObject<GroupActivity.GroupActivityResult>();
					if (result.Left) {
						Finish();
					}
				}
				
				// for any edits, refresh members
				if (mGroupManager!=null) {
					mGroupManager.Refresh();
					mGroup = mGroupManager.Group;
					FindViewById<TextView>(Resource.Id.chat_title).Text = mGroup.GetDisplayName(mGroupManager);
					loadParticipants();
				}
			}
			else if (requestCode==REQUEST_INCOMING_VOIP_ACTIVITY) {// VoipActivity result
				if (resultCode == Result.Ok) {
					var result = data.GetObject<VoipActivity.VoipActivityResult>();
					if (result.GotoChat) {
						if (mPeer==null || mPeer.Id!=result.Peer.Id) {
							var participants=new List<ClEmployee>();
							participants.Add(result.Peer);
							StartAdhocChat(participants);
						}
					}
					// Only an Ok call-screen result skips the base handler.
					return;
				}
			}
			
			base.OnActivityResult (requestCode, resultCode, data);
		}
		


		/// <summary>
		/// Builds an ad hoc group with the current user as owner and the participants as members,
		/// and shows a progress prompt while it is saved. After the save, the inner callback
		/// refreshes the group, creates its conversation and calls the caller's callback. An
		/// exception dismisses the prompt, shows a toast and closes the screen.
		/// </summary>
		private async void CreateAdhocGroup (Action callback)
		{
			mGroup=new ClGroup(ClGroupType.AdHoc,false);
			mGroupManager=new GroupManager(mGroup);
			// force add owner
			mGroupManager.Owners.Add(AppServices.DirectoryService.GetSelf());

			mGroupManager.Members.AddRange(mParticipants);

			ShowDialogPrompt(Resources.GetString(Resource.String.creating_chat_room));
			
			try {
				// ToList passes a separate copy of the member list.
				await mGroupManager.AddAndCreateORSaveGroupMembers(mGroupManager.Members.ToList(), () => {
					DismissDialogPrompt();
					
					mGroupManager.Refresh();
					mGroup = mGroupManager.Group;
					// create conversation for this group
					mConversation = AppServices.InboxService.CreateGroupConversation(mGroupManager.Group);
					callback();
				});
			} catch (Exception x) {
				DismissDialogPrompt();
				var toast=Toast.MakeText(this,"Chat Room Creation Failed: "+x.Message,ToastLength.Long);
				toast.SetGravity(GravityFlags.Center,0,0);
				toast.Show();
				Finish();
			}				
		}
		
		/// <summary>
		/// Call only once mConversation is set. Handlers are removed before they are added so that
		/// a repeated call leaves one subscription each. The cached messages are shown first, and
		/// then NUM_IN_CHAT newer ones are fetched and merged.
		/// </summary>
		private void loadChat ()
		{
			SetupHeaderUI();
			
			AppServices.InboxService.Refresh -= HandleConversationListRefresh;
			AppServices.InboxService.NewMessages -= HandleNewMessages;	
			AppServices.InboxService.Refresh += HandleConversationListRefresh;
			AppServices.InboxService.NewMessages += HandleNewMessages;

			if (mConversation is GroupConversation)
			{
				var groupId = (mConversation as GroupConversation).GroupId;				
				mGroup = AppServices.DirectoryService.GetGroup(groupId);
				var groupManager = new GroupManager (mGroup);
				SetupHeader(mGroup.GetDisplayName(groupManager), false, true);
				AppServices.TrackingService.View ("chat_group");
			}
			else if (mConversation is PrivateConversation)
			{
				var peerId = (mConversation as PrivateConversation).PeerId;				
				mPeer = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(peerId);

				SetupHeader(mPeer.GetDisplayName(),true,true);
				mPresenceDot.UpdateWithPresence(mPeer);
				AppServices.TrackingService.View ("chat_private");
			} else {
				// Only group and private conversations can be shown.
				throw new Exception ("unknown conversation type passed in to ChatActivity : " + mConversation);
			}			
			loadParticipants ();
			var cachedMsgs = AppServices.InboxService.GetCachedMessages (mConversation);

			global::Android.Util.Log.Debug("QUAVOTIX","ChatActivity this is the cached count:" + cachedMsgs.Count);
			
			// An empty cache still shows the conversation's known last message, if there is one.
			if (cachedMsgs.Count == 0 && mConversation.LastMessage != null)
				cachedMsgs = new List<ConversationMessageBase>() { mConversation.LastMessage };
			adap.loadData (cachedMsgs.ToList ());
			
			MarkConversationAsRead();
			
			// alway spawn a thread to get the latest
			
			AppServices.InboxService.GetMessagesAsync(mConversation,Consts.NUM_IN_CHAT).ContinueWith(t => {
				if (t.IsFaulted)
					return;
				var msgs = t.Result;
				if (msgs.Count>0) {
					adap.loadData (msgs.ToList ());
				}
			}, AppServices.MainThreadScheduler);
		}
		
		/// <summary>
		/// The conversation swap is marshalled to the main thread, and Wait blocks until it is
		/// done, so the comparison below sees the old copy in oldConv.
		/// </summary>
		private void HandleConversationListRefresh(object s, EventArgs e)
		{
			// Upon new messages, we need to load the full list of messages in UI since
			// sometimes refresh is fired before all messages from conversation get saved to the DB,
			// (e.g. messages from two separate subconversations)
			
			var newConv = AppServices.InboxService.GetConversation(mConversation.Id);
			if (newConv==null) {
				AppServices.Log.Error(LogCategory.InboxService, "ConversationListRefresh but conv not found");
				return;
			}
			
			var oldConv=mConversation;
			
			ClTaskFactory.Default.StartNew (() => {
				mConversation=newConv;
			}, CancellationToken.None, TaskCreationOptions.None, AppServices.MainThreadScheduler).Wait();
			
			// either messages are not the same
			// or the no. of messages is the same
			if (newConv.LastMessage==null
				|| oldConv.LastMessage==null
				|| newConv.LastMessage.Id!=oldConv.LastMessage.Id) {
				// Fetches at least five messages. For example, 12 old and 15 new gives 3, which is
				// raised to 5, while 10 old and 30 new fetches 20.
				var toFetch=newConv.MessageCount-oldConv.MessageCount;
				if (toFetch<5) {
					toFetch=5;
				}
				// OnlyOnRanToCompletion makes t.Result safe to read; faulted fetches are dropped.
				AppServices.InboxService.GetMessagesAsync(newConv,toFetch)
					.ContinueWith(t => {
						adap.loadData (t.Result.ToList ());
				}, CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, AppServices.MainThreadScheduler);
			
			}
		}
		
		private void HandleNewMessages(object s, ConversationMessageEventArgs e)
		{
			// Only the first message of the event is examined, and it is added only when it
			// belongs to this conversation.
			var msg=e.NewMessages[0];
			if (msg.Conversation.Id==mConversation.Id) {
				RunOnUiThread(() => {
					adap.loadData(new List<ConversationMessageBase>() {msg});
				});
			}
		}
		
		/// <summary>
		/// Resolves each participant id through the directory, so the list holds employee records
		/// rather than participant entries.
		/// </summary>
		private void loadParticipants() {
			mParticipants=mConversation.GetParticipants().ToList().Select(p => {
				return AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(p.EmployeeId);
			}).ToList();
		}
		
		/// <summary>
		/// Looks the image view up by tag within parent; nothing happens if no view has that tag.
		/// </summary>
		private void SetBitmap(string elementId, View parent, Bitmap bitmap)
		{
			var imgView = (ImageView)parent.FindViewWithTag(elementId);

			if (imgView != null)
				imgView.SetImageBitmap(bitmap);			
		}


		/// <summary>
		/// Skips while a load is running or when the last page added nothing. For example, if the
		/// first shown message is dated 10:00, the fetch asks for messages sent before it and
		/// records 10:00. If the page adds nothing, the next call still sees 10:00 and returns.
		/// </summary>
		public void loadMoreChats() {
			if (loadingMoreChats)
				return;
			if (adap.items[0].DateSent.Equals(last_time_queried))
				return;

			loadingMoreChats = true;
		
			// Pages NUM_IN_CHAT messages older than the oldest one shown; the busy flag is cleared
			// on both success and fault so paging can resume.
			AppServices.InboxService.GetMessagesAsync(mConversation, Consts.NUM_IN_CHAT, adap.items[0].DateSent, null).ContinueWith(t=>{
						if (t.IsFaulted) {
							loadingMoreChats = false;
							Log.Debug("QUAVOTIX", "get message failed : " + t.Exception);
							return;
						}
						last_time_queried = adap.items[0].DateSent;
						var msgs = t.Result;
						adap.loadData (msgs.ToList ());
						loadingMoreChats = false;
			}, AppServices.MainThreadScheduler);
		}
		
		/// <summary>
		/// Records a tracking event and then sends synchronously, adding the returned message to
		/// the list. For example, "hello" to an unconfirmed private peer records length "5", type
		/// "Private" and invite "True". Any exception is logged, shown in a dialog and reported as
		/// false.
		/// </summary>
		public bool SendMessage (string message)
		{

			try
			{
				var typeString="unknown";
				if (mConversation!=null)
				{
					typeString=mConversation.ConversationType.ToString();
				}
				var unconfirmedString="false";
				if (mPeer!=null)
				{
					unconfirmedString=(!mPeer.IsConfirmed).ToString();
				}
				AppServices.TrackingService.Event("message_sent",
					new Segment.Model.Properties()
					{
						{"length",message.Length.ToString()},
						{"type",typeString},
						{"invite",unconfirmedString}
					});
				
				var msg = AppServices.InboxService.SendMessage (mConversation, message);
				adap.loadData (new List<ConversationMessageBase>() { msg });
			}
			catch (Exception e)
			{
				AppServices.Log.Error(LogCategory.VoipService, "Error sending a chat message: " + e.ToString());

				var alertBuilder = new AlertDialog.Builder(this);
				alertBuilder.SetTitle("Error");
				var view = base.LayoutInflater.Inflate (Resource.Layout.dialog_generic, null);
				var content = view.FindViewById<TextView>(Resource.Id.dialog_message);
				content.Text = "Error sending the message. Please make sure you are connected to the Internet.";
				alertBuilder.SetView(view);
				alertBuilder.SetPositiveButton("Ok", (s, ev) =>
				{
				});
				alertBuilder.Show();
				return false;
			}			
			return true;
		}
		
		/// <summary>
		/// Only moves the seen date forward, and does nothing until a conversation exists. If the
		/// last item is at 10:05 and seen is 10:00, seen becomes 10:05; if both are 10:05, nothing
		/// is written.
		/// </summary>
		private void MarkConversationAsRead() {
			if (mConversation!=null) {
				var lastItemDate=mConversation.GetLastItemDate();
				var seenDate=AppServices.InboxService.GetDateSeen(mConversation);
				if (lastItemDate>seenDate) {
					AppServices.InboxService.SetDateSeenAsync(mConversation,lastItemDate);
				}
				
			}

		}
	}
}
