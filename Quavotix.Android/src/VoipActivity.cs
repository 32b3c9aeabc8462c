/*
 * Drives the screen for one voice call with one peer. It shows one of three layouts: start a call,
 * answer an incoming offer, or in a call. The layout is first chosen from the intent arguments and
 * then follows the call's state. The call is held in a VoipViewModel that is read and stored
 * through GetVoipViewModel and SetVoipViewModel, and this screen uses it only while its peer
 * matches Peer. SetNewVoipCall attaches a call and subscribes to the view model's events, whose
 * state changes run UpdateStatus; OnDestroy undoes the subscriptions and the wake and keyguard
 * locks taken for the call.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Views;
using Android.Content.PM;
using IxveZa;
using Quavotix.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Quavotix.Android
{
	[Activity (Label = "VoipActivity", ScreenOrientation = ScreenOrientation.Portrait)]			
	public class VoipActivity : BaseActivity
	{
		View mChatButton;
		View mMuteButton;
		View mSpeakerButton;
		View mNetworkButton;

		/// <summary>
		/// Last quality level reported by the call, from 0 (best) to 5 (worst); UpdateNetworkButton
		/// maps it to a background image.
		/// </summary>
		int mCurrentVoipQuality;

		View mStatContainer;
		TextView mStatRtt;
		TextView mStatLocalIP;
		TextView mStatRemoteIP;
		TextView mStatSendingBandwidth;
		TextView mStatSendingLoss;
		TextView mStatSendingJitter;
		TextView mStatReceivingBandwidth;
		TextView mStatReceivingLoss;
		TextView mStatReceivingJitter;

		public ClEmployee Peer;
		/// <summary>
		/// When true, the chat button closes this screen to return to the chat that opened it,
		/// instead of opening a new chat screen.
		/// </summary>
		private bool mFromChatActivity;
		/// <summary>
		/// Set by UpdateStatus once the call reaches Incall, so a call that was answered can be
		/// told from one that never connected.
		/// </summary>
		bool mWasInCall = false;

		private PowerManager.WakeLock mWakeLock;
		private KeyguardManager.KeyguardLock mKeyguardLock;

		/// <summary>
		/// Yields the stored view model only when it belongs to Peer. It is null before Peer is set
		/// and null while the stored model is for a different person. Every handler that touches
		/// the call therefore sees null instead of another peer's call.
		/// </summary>
		VoipViewModel mViewModel {
			get {
				if (Peer == null)
					return null;
				var vvm = GetVoipViewModel ();
				if (vvm != null && vvm.Peer.Id != Peer.Id)
					return null;
				return vvm;
			}
		}

		protected override void OnCreate (Bundle bundle)
		{		
			base.OnCreate (bundle);

			RequestWindowFeature (WindowFeatures.NoTitle);
			SetContentView (Resource.Layout.VoipLayout);

			// A missing argument object sends the user to the main screen and skips the rest of
			// setup, so no view lookups or handlers are wired in that case.
			var args = Intent.GetObject<VoipActivityArgs> ();
			if (args == null) {
				StartActivity (typeof(MainActivity));
				return;
			}

			// An existing call takes priority over a bare peer; the peer alone only opens
			// start-call mode, with false so the button may read "Hangup Current Call" when
			// another call is running.
			if (args.VoipCall != null) {
				SetNewVoipCall (args.VoipCall);
			}
			else if (args.Peer != null) {
				Peer = args.Peer;
				PeerUIUpdate (args.Peer);
				SetupStartCallModeUI (false);
				
				if (!args.Peer.IsConfirmed) {
					var toast = Toast.MakeText (this, "This user is not using Quavotix yet, you can chat with them, but cannot call them.", ToastLength.Long);
					toast.SetGravity (GravityFlags.Center, 0, 0);
					toast.Show ();
				}
			}
			// Read after both branches, so it applies whether the screen was opened for a call or
			// for a peer.
			mFromChatActivity = args.FromChatActivity;

			FindViewById<View> (Resource.Id.connectivity_container).Visibility = ViewStates.Gone;

			if (CurrentActivity == null) {
				global::Android.Util.Log.Debug ("QUAVOTIX", "VoipActivity::OnCreate() BaseActivity.CurrentActivity is null");
			}

			mChatButton = FindViewById<View> (Resource.Id.chat_button);
			mChatButton.SetBackgroundDrawable (ImageUtils.GetDrawableWithColor(Resources, Resource.Drawable.chat_button, Resource.Color.quavotix_blue));
			mChatButton.Click += HandleChatBtnClick;
			FindViewById <View> (Resource.Id.voip_hangup_button_new).Click += HandleHangupClick;
			FindViewById <Button> (Resource.Id.voip_answer_accept_btn).Click += HandleCallOfferAcceptClick;
			FindViewById <Button> (Resource.Id.voip_answer_reject_btn).Click += HandleCallOfferRejectClick;
			FindViewById <Button> (Resource.Id.voip_answer_reject_and_chat_btn).Click += HandleCallOfferRejectAndChatClick;
			FindViewById <Button> (Resource.Id.start_free_call_button).Click += HandleCallStartClick;

			mMuteButton = FindViewById <View> (Resource.Id.mute_button);
	   	mSpeakerButton = FindViewById <View> (Resource.Id.speaker_button);
	    mNetworkButton = FindViewById <View> (Resource.Id.network_button);

	    // Stats
	    mStatContainer = FindViewById <View> (Resource.Id.stats_container);
	    mStatRtt = FindViewById <TextView> (Resource.Id.stats_rtt);
	    mStatLocalIP = FindViewById <TextView> (Resource.Id.stats_local_ip);
	    mStatRemoteIP = FindViewById <TextView> (Resource.Id.stats_remote_ip);
	    mStatSendingBandwidth = FindViewById <TextView> (Resource.Id.stats_sending_bandwidth);
	    mStatSendingLoss = FindViewById <TextView> (Resource.Id.stats_sending_loss);
	    mStatSendingJitter = FindViewById <TextView> (Resource.Id.stats_sending_jitter);
	    mStatReceivingBandwidth = FindViewById <TextView> (Resource.Id.stats_receiving_bandwidth);
	    mStatReceivingLoss = FindViewById <TextView> (Resource.Id.stats_receiving_loss);
	    mStatReceivingJitter = FindViewById <TextView> (Resource.Id.stats_receiving_jitter);

	    // Disable button until call been setup.
			mNetworkButton.Enabled = false;
			mNetworkButton.Alpha = 0.5f;

      mMuteButton.Click += HandleMuteButtonClick;
      mSpeakerButton.Click += HandleSpeakerButtonClick;
      mNetworkButton.Click += HandleNetworkButtonClick;

      // Only calls passed in with NewCall are rung here; HandleCallStartClick rings the calls it
      // starts itself.
      if (args.NewCall)
      	args.VoipCall.Ring ();

      // Brings the layout in line with the call's current state; with no call attached,
      // UpdateStatus leaves the start-call layout from above untouched.
      UpdateStatus ();
		}

		void HandleChatBtnClick (object sender, System.EventArgs e)
		{
			if (mFromChatActivity) {
				Finish ();
			} else {
				// The conversation is created off the UI thread, and the continuation runs on the
				// main-thread scheduler so it can start an activity; if creation faults, nothing
				// happens and the user stays here.
				ClTask
					.Run(() => AppServices.InboxService.CreatePrivateConversation (Peer))
					.ContinueWith(t => {
						if (t.IsFaulted)
							return;

						var conv = t.Result;
						var intent = new Intent (this, typeof(ChatActivity));
						intent.SetObject (new ChatActivity.ChatActivityArgs(){Conversation = conv, FromVoipActivity = true});
						StartActivity (intent);			
					}, AppServices.MainThreadScheduler);
			}
		}

		void HandleCallStartClick (object sender, System.EventArgs e)
		{
      // End any in-progress call, even if it's with the current person.
      var ongoingCall = AppServices.VoipService.GetCurrent ();
      // The start button doubles as a hang-up: with a live call (to anyone) the first press ends
      // it and resets the screen, and a second press then starts the call to Peer.
      if (ongoingCall != null && !ongoingCall.CurrentState.IsEnded ()) {
        ongoingCall.Hangup ();
        // Clearing the stored model here makes mViewModel null, so later events and button presses
        // no longer reach the ended call.
        SetVoipViewModel (null);

        // Flip back to the call start UI.
        SetupStartCallModeUI (true);
      }
      else {
  			// SetNewVoipCall must run before Ring and UpdateStatus, because it stores the view
  			// model that UpdateStatus reads through mViewModel.
  			var voipCall = AppServices.VoipService.StartCall (Peer.Id);
  			SetNewVoipCall (voipCall);
  			voipCall.Ring ();

  			UpdateStatus ();
      }
		}

		void HandleNetworkButtonClick(object sender, System.EventArgs e)
		{
			// Toggles the stats panel; the selected flag also picks the highlighted variant of the
			// quality image in UpdateNetworkButton.
			if (mNetworkButton.Selected) {
				mNetworkButton.Selected = false;
				mStatContainer.Visibility = ViewStates.Gone;
			} else {
				mNetworkButton.Selected = true;
				mStatContainer.Visibility = ViewStates.Visible;
			}
			UpdateNetworkButton();
		}

		void HandleSpeakerButtonClick (object sender, System.EventArgs e)
		{				
			// Any path other than Speaker, not only Receiver, switches to Speaker.
			if (PlatformStuff.Audio.Path == AudioPath.Speaker) {
				PlatformStuff.Audio.Path = AudioPath.Receiver;
			} else {
				PlatformStuff.Audio.Path = AudioPath.Speaker;
			}

			UpdateStatus ();
		}

		void HandleMuteButtonClick (object sender, System.EventArgs e)
		{
			// In start-call mode no call is attached, so there is nothing to mute.
			if (mViewModel == null)
				return;
			// Flips the current mute state, then UpdateStatus mirrors it in the button's selected
			// look.
			mViewModel.Voip.MuteSound(!mViewModel.Voip.IsMuted);
			UpdateStatus ();
		}

		void HandleCallOfferRejectClick (object sender, System.EventArgs e)
		{
			// Rejects the offer and returns a result with Rejected set and GotoChat clear, so the
			// opening screen can act on it before this one finishes.
			mViewModel.Voip.Reject ();
			var res = new VoipActivityResult(){
				Rejected = true, 
				GotoChat = false,
				Peer = mViewModel.Peer
			};
			var intent = new Intent ();
			intent.SetObject (res);
			SetResult (Result.Ok, intent);
			Finish ();
		}

		void HandleCallOfferRejectAndChatClick (object sender, System.EventArgs e)
		{
			// Same as plain reject, except GotoChat is set so the opening screen can go to the
			// chat with this peer.
			mViewModel.Voip.Reject ();
			var res = new VoipActivityResult(){
				Rejected = true, 
				GotoChat = true,
				Peer = mViewModel.Peer
			};
			var intent = new Intent ();
			intent.SetObject (res);
			SetResult (Result.Ok, intent);
			Finish ();
		}

		void HandleCallOfferAcceptClick (object sender, System.EventArgs e)
		{	
			// Only accepts; the switch to the in-call layout arrives later through the
			// StateChanged event and UpdateStatus.
			mViewModel.Voip.Accept ();	
		}

		void HandleHangupClick (object sender, System.EventArgs e)
		{
			// Ending the call does not close the screen here; the resulting state change reaches
			// UpdateStatus, which calls CallEnded.
			if (mViewModel != null && mViewModel.Voip != null)
				mViewModel.Voip.Hangup ();
		}

		void UnlockMe ()
		{
			global::Android.Util.Log.Debug ("QUAVOTIX", "VoipActivity::UnlockMe()");

		  // These window flags let the call screen show over the lock screen, dismiss the keyguard
		  // and turn the display on, so an incoming call can be answered from a locked device.
		  Window.AddFlags(WindowManagerFlags.DismissKeyguard);
		  Window.AddFlags( WindowManagerFlags.ShowWhenLocked );
		  Window.AddFlags(WindowManagerFlags.TurnScreenOn);
		}

		void SetNewVoipCall (IVoipCall voipCall)
		{
			// Peer is replaced by the call's peer before mViewModel is read below, so the peer
			// check in mViewModel matches the model stored here.
			Peer = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById(voipCall.PeerId);
			CreatePersistentNotif(voipCall);
			var vvm = GetVoipViewModel ();
			// An existing stored model is reused only if it already holds a call with this same
			// peer; otherwise a fresh one wraps voipCall and replaces it.
			if (vvm == null || vvm.Voip == null || vvm.Voip.PeerId != Peer.Id) {
				vvm = new VoipViewModel (AppServices.DirectoryService, voipCall);
				SetVoipViewModel (vvm);
			}

			mViewModel.StateChanged += HandleVoipStateChanged;
			mViewModel.StatsReported += HandleVoipStatsReported;
			mViewModel.NetworkQualityChanged += HandleNetworkQualityChanged;
			mViewModel.PeerUpdated += HandlePeerUpdated;
			// Called once directly so the name, picture and numbers are shown at once rather than
			// only after the first PeerUpdated event.
			HandlePeerUpdated (null, null);

			// Keep the screen on.
			PowerManager pm = (PowerManager)GetSystemService(PowerService);
			// The full wake lock keeps the screen on, and AcquireCausesWakeup turns it on for an
			// incoming call. It is taken once per screen, for its first call, and released in
			// OnDestroy.
			if (mWakeLock == null) {
				mWakeLock = pm.NewWakeLock(WakeLockFlags.Full | WakeLockFlags.AcquireCausesWakeup, "Quavotix");
				mWakeLock.Acquire();
			}

			KeyguardManager km = (KeyguardManager) GetSystemService(KeyguardService);
			// The keyguard is disabled from the first call on this screen and re-enabled in
			// OnDestroy.
			if (mKeyguardLock == null) {
				mKeyguardLock = km.NewKeyguardLock("Quavotix");
				mKeyguardLock.DisableKeyguard();
			}

			UnlockMe ();
		}

		void HandlePeerUpdated (object sender, System.EventArgs e)
		{			
			// The event may arrive off the UI thread, so the Peer update and the view changes are
			// posted to it.
			RunOnUiThread (() => {
				Peer = mViewModel.Peer;
				PeerUIUpdate(mViewModel.Peer);
			});
		}

		void PeerUIUpdate (ClEmployee peer)
		{
			FindViewById<TextView> (Resource.Id.voip_peer_name).Text = peer.GetDisplayName ();
			FindViewById<TextView> (Resource.Id.voip_peer_details).Text = peer.GetDisplayTitleCompany ();
			SetupHeader (peer.GetDisplayName (), false, true);

			// Make sure start-call button is enabled.
			FindViewById<Button> (Resource.Id.start_free_call_button).Enabled = Peer.IsConfirmed;

			var pic = FindViewById<ProfileImageView> (Resource.Id.voip_peer_pic);
			pic.ShowPresence = false;
			pic.UpdateEmployee(peer, true);

			var pstn0 = FindViewById<View> (Resource.Id.voip_peer_pstn0);
			var pstn1 = FindViewById<View> (Resource.Id.voip_peer_pstn1);
			var pstn2 = FindViewById<View> (Resource.Id.voip_peer_pstn2);
			var pstnButtons = new List<View> { pstn0, pstn1, pstn2 };
			
			// Mobile numbers are dropped, and the first three of the remaining numbers fill the
			// three slots in order. For example, four landline numbers show slots 0 to 2, and a
			// single one shows only slot 0.
			var ns = Peer.GetPhoneNumbers ().Where(p => p.Type != ClPhoneNumberType.Mobile).ToList();

			// All slots are hidden first so a peer with fewer numbers than before leaves no stale
			// buttons visible.
			pstn0.Visibility = ViewStates.Gone;
			pstn1.Visibility = ViewStates.Gone;
			pstn2.Visibility = ViewStates.Gone;

			for (int i = 0; i < ns.Count && i < pstnButtons.Count; i++) {
				var p = ns [i];
				var pstnBtn = pstnButtons [i];
				ViewHelper.UpdatePstnButton (pstnBtn, p);
				// Removing before adding keeps exactly one subscription per button across repeated
				// peer updates.
				pstnBtn.Click -= HandlePstnButtonClick;
				pstnBtn.Click += HandlePstnButtonClick;
				pstnBtn.Visibility = ViewStates.Visible;
			}
		}

		void HandlePstnButtonClick(object sender, System.EventArgs e)
		{
			var pstn0 = FindViewById<View> (Resource.Id.voip_peer_pstn0);
			var pstn1 = FindViewById<View> (Resource.Id.voip_peer_pstn1);
			var pstn2 = FindViewById<View> (Resource.Id.voip_peer_pstn2);
			// The list is rebuilt with the same filter as PeerUIUpdate, so a slot's index selects
			// the same number that was drawn on it.
			var ns = Peer.GetPhoneNumbers ().Where(p => p.Type != ClPhoneNumberType.Mobile).ToList();
			ClPhoneNumber selectedPhoneNumber = null;

			if (sender.Equals(pstn0))
				selectedPhoneNumber = ns[0];
			else if (sender.Equals(pstn1))
				selectedPhoneNumber = ns[1];
			else if (sender.Equals(pstn2))
				selectedPhoneNumber = ns[2]; 

			if(selectedPhoneNumber != null){
				// ActionCall dials directly through the phone app rather than over the VoIP call.
				var dialIntent = new Intent(Intent.ActionCall);
				dialIntent.SetData(global::Android.Net.Uri.Parse(selectedPhoneNumber.PhoneNumber.GetDialPhoneUrl()));
				StartActivity (dialIntent);
			}
		}

		void HandleNetworkQualityChanged (object sender, VoipNetworkQualityChangedEventArgs e)
		{
			// The value is stored before the UI refresh so UpdateNetworkButton reads the new
			// level.
			mCurrentVoipQuality = e.NewNetworkQuality;

			RunOnUiThread (() => {
				UpdateNetworkButton();
			});
		}

		void UpdateNetworkButton ()
		{
			RunOnUiThread (() => {
				var selected = mNetworkButton.Selected;
				// Each level from 0 to 5 picks a bar image from full to empty, in a selected or
				// plain variant; for example, level 2 with the stats panel open shows
				// network_60_selected. Any other value leaves the current image as it is.
				switch(mCurrentVoipQuality)
				{
				case 0:
					if (selected) {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_100_selected);
					} else {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_100);
					}
					break;
				case 1:
					if (selected) {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_80_selected);
					} else {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_80);
					}
					break;
				case 2:
					if (selected) {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_60_selected);
					} else {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_60);
					}
					break;
				case 3:
					if (selected) {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_40_selected);
					} else {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_40);
					}
					break;
				case 4:
					if (selected) {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_20_selected);
					} else {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_20);
					}
					break;
				case 5:
					if (selected) {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_0_selected);
					} else {
						mNetworkButton.SetBackgroundResource (Resource.Drawable.network_0);
					}
					break;
				default:
					break;
				}
			});
		}

		void HandleVoipStatsReported(object sender, VoipCallStatsReportedEventArgs e)
		{
			RunOnUiThread (() => {
				// The network button, disabled in OnCreate, becomes usable once the first stats
				// report arrives, so the panel never opens empty.
				mNetworkButton.Enabled = true;
				mNetworkButton.Alpha = 1;

				// Update network stats.
				UpdateNetworkStat ();
			});
		}

		void HandleVoipStateChanged(object sender, VoipCallStateChangedEventArgs e)
		{	
			UpdateStatus ();
		}

		void CallEnded (bool showEndedState = true)
		{
			// Wait 1 second before ending the activity. This reduces the likliehood that we've had
			// time to fully disconnect ICE, so that in-flight availability updates will let the
			// other side know we're unavailable for voip.
			ClTask
				.Run(() => System.Threading.Thread.Sleep(1000))
				.ContinueWith(t =>{					
					// The continuation runs on the main-thread scheduler, so the view changes
					// below happen on the UI thread after the one-second wait.
					SetVoipViewModel (null);
					// UpdateStatus uses the default, which returns the screen to start-call mode
					// so the user can call the same peer again.
					if (showEndedState) {
						SetupStartCallModeUI ();
					} else {						
						var res = new VoipActivityResult(){
							Rejected = false, 
							GotoChat = false,
							WasInCall = mWasInCall,
							Peer = mViewModel.Peer
						};
						var intent = new Intent ();
						intent.SetObject (res);
						SetResult (Result.Ok, intent);
						Finish ();
					}
				}, AppServices.MainThreadScheduler);
		}

		protected override void OnDestroy ()
		{
			// Releases the locks taken in SetNewVoipCall; each field is nulled so it is released
			// only once.
			if (mKeyguardLock != null) {
				// Reeenable it, so that when the screen is unlocked, it won't launch
				// our activity 
				mKeyguardLock.ReenableKeyguard ();
				mKeyguardLock = null;
			}

			if(mWakeLock != null){
				// Release is guarded by IsHeld so an already released wake lock is not released
				// again.
				if(mWakeLock.IsHeld)
					mWakeLock.Release();
				mWakeLock = null;
			}

			// Handlers are removed so the view model, which may outlive this screen, stops calling
			// into a destroyed activity.
			if (mViewModel != null) {
				mViewModel.StateChanged -= HandleVoipStateChanged;
				mViewModel.StatsReported -= HandleVoipStatsReported;
				mViewModel.NetworkQualityChanged -= HandleNetworkQualityChanged;
				mViewModel.PeerUpdated -= HandlePeerUpdated;

				// The stored model is cleared only when the call has ended; a live call keeps its
				// model for whatever screen shows it next.
				if (mViewModel.Peer.Id == Peer.Id && mViewModel.Voip.CurrentState.IsEnded ())
					SetVoipViewModel (null);
			}

			base.OnDestroy ();
		}

		void UpdateStatus ()
		{	
			RunOnUiThread(() =>
			{
				// Nothing to show before a call is attached, such as in start-call mode.
				if(mViewModel == null || mViewModel.Voip == null)
					return;

				// Update mute button
				mMuteButton.Selected = mViewModel.Voip.IsMuted;

				// Update speaker button
        mSpeakerButton.Selected = PlatformStuff.Audio.Path == AudioPath.Speaker;
			
				// Set call UI if necessary
				SetupInCallModeForUI ();

				// End the activity when the call has ended.
				if (mViewModel.Voip.CurrentState.IsEnded ()) {
					// The in-call layout set above is kept in place during the one-second wait
					// before CallEnded switches to start-call mode.
					CallEnded ();
				} 
				else if (mViewModel.Voip.CurrentState == VoipCallState.Incoming) {
					// An incoming call overrides the in-call layout just applied with the answer
					// and reject controls.
					SetupAnsweringModeForUI ();
				}
        else if (mViewModel.Voip.CurrentState == VoipCallState.Incall) 
        {
          mWasInCall = true;
        }
			});
		}			

		private void SetupInCallModeForUI ()
		{
      this.FindViewById<View> (Resource.Id.action_container).Visibility = ViewStates.Visible;
			this.FindViewById<View> (Resource.Id.call_offer_container).Visibility = ViewStates.Gone;
      this.FindViewById<View> (Resource.Id.mid_container).Visibility = ViewStates.Visible;
			this.FindViewById<View> (Resource.Id.voip_peer_name).Visibility = ViewStates.Gone; // Set name in the header

			this.FindViewById<View>(Resource.Id.header_container).SetBackgroundColor (this.Resources.GetColor (Resource.Color.quavotix_blue));
			this.FindViewById<View> (Resource.Id.connectivity_container).Visibility = ViewStates.Visible;

			this.FindViewById<View> (Resource.Id.voip_hangup_button).Visibility = ViewStates.Gone;
      this.FindViewById<View> (Resource.Id.start_free_call_button_container).Visibility = ViewStates.Gone;
		}

		private void SetupAnsweringModeForUI ()
		{
			// Invisible rather than Gone keeps the space of the hidden containers, so the layout
			// does not shift when the call is answered.
			this.FindViewById<View> (Resource.Id.action_container).Visibility = ViewStates.Invisible;
			this.FindViewById<View> (Resource.Id.call_offer_container).Visibility = ViewStates.Visible;
			this.FindViewById<View> (Resource.Id.mid_container).Visibility = ViewStates.Invisible;
			this.FindViewById<View> (Resource.Id.voip_peer_name).Visibility = ViewStates.Visible;

			this.FindViewById<View>(Resource.Id.header_container).SetBackgroundColor (this.Resources.GetColor (Resource.Color.quavotix_red));
			this.FindViewById<View> (Resource.Id.connectivity_container).Visibility = ViewStates.Gone;

			this.FindViewById<View> (Resource.Id.voip_hangup_button).Visibility = ViewStates.Visible;
			this.FindViewById<View> (Resource.Id.start_free_call_button_container).Visibility = ViewStates.Gone;
		}

		enum VoipUIMode
		{
			Incall,
			CallOffer,
			CallStart
		}

		private void SetupStartCallModeUI(bool start = false)
		{
      this.FindViewById<View> (Resource.Id.action_container).Visibility = ViewStates.Visible;
      this.FindViewById<View> (Resource.Id.call_offer_container).Visibility = ViewStates.Gone;
			this.FindViewById<View> (Resource.Id.mid_container).Visibility = ViewStates.Visible;
			this.FindViewById<View> (Resource.Id.voip_peer_name).Visibility = ViewStates.Gone;	// Set name in the header

			this.FindViewById<View> (Resource.Id.header_container).SetBackgroundColor (this.Resources.GetColor (Resource.Color.quavotix_blue));
			this.FindViewById<View> (Resource.Id.connectivity_container).Visibility = ViewStates.Gone;

			this.FindViewById<View> (Resource.Id.voip_hangup_button).Visibility = ViewStates.Gone;
			this.FindViewById<View> (Resource.Id.start_free_call_button_container).Visibility = ViewStates.Visible;

			// If we don't override the page when a start-free-call occurs, then we should indicate as such when entering call setup mode.			
			var currentCall = AppServices.VoipService.GetCurrent ();
			// With start false and a call to someone else in progress, the button reads "Hangup
			// Current Call", matching what HandleCallStartClick does on the first press. With
			// start true, which HandleCallStartClick passes after hanging up, it always reads
			// "Start Free Call".
			if (!start && currentCall != null && currentCall.PeerId != Peer.Id) {
				FindViewById<Button> (Resource.Id.start_free_call_button).Text = "Hangup Current Call";
			} else {
				FindViewById<Button> (Resource.Id.start_free_call_button).Text = "Start Free Call";
			}
		}

		void UpdateNetworkStat ()
		{
			// No stats are drawn without a call or for a MockVoipCall.
			if (mViewModel.Voip == null || mViewModel.Voip is MockVoipCall)
				return;
			var stats = mViewModel.Voip.Stats;
			// Shows the instant value of each metric; for example, a round trip of 120 shows as
			// "120ms" and a send loss of 3 as "(3%)".
			mStatRtt.Text = string.Format ("{0}ms", stats.RttMsec.InstantValue);
			mStatLocalIP.Text = stats.LocalAddress;
			mStatRemoteIP.Text = stats.RemoteAddress;
			mStatSendingBandwidth.Text = "(" + stats.Send.TransportBytesPerSec.InstantValue + "b/s)";
			mStatSendingLoss.Text = "(" + stats.Send.LossPercent.InstantValue + "%)";		
			mStatSendingJitter.Text = "(" + stats.Send.JitterMsec.InstantValue + "ms)";
			
			mStatReceivingBandwidth.Text = "(" + stats.Recv.TransportBytesPerSec.InstantValue + "b/s)";
			mStatReceivingLoss.Text = "(" + stats.Recv.LossPercent.InstantValue + "%)";		
			mStatReceivingJitter.Text = "(" + stats.Recv.JitterMsec.InstantValue + "ms)";		
		}


		/// <summary>
		/// Passed in the starting intent and read in OnCreate; VoipCall takes priority over Peer.
		/// </summary>
		public class VoipActivityArgs
		{
			public IVoipCall VoipCall;
			public ClEmployee Peer;
			/// <summary>
			/// Makes OnCreate ring VoipCall.
			/// </summary>
			public bool NewCall;
			public bool FromChatActivity;
		}
		
		/// <summary>
		/// Returned through SetResult by the reject handlers and CallEnded.
		/// </summary>
		public class VoipActivityResult
		{
			public bool Rejected; // user rejected incoming call.
			public bool GotoChat; // while rejecting, user wants to go to the chat window
			/// <summary>
			/// Set once the call reached Incall, which tells an answered call from one that was
			/// never picked up.
			/// </summary>
			public bool WasInCall; // was user in call when we hanged out
			public ClEmployee Peer; // person we were in call with
		}
	}
}
