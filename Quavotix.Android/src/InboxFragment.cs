/*
 * Shows the inbox of conversations and calls, and opens the matching chat or conference-call
 * screen when a row is tapped. Each view creation keeps the existing entry list and
 * MainChatsAdapter but builds a new InboxViewModel. OnResume subscribes to that model's
 * ModelPopulated event and to directory employee updates and then starts population; OnPause
 * removes both handlers. Model results are loaded into the adapter on the UI thread.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using Quavotix;
using CS=IxveZa;
using System.Linq;
using Android.Support.V4.View;
using Android.Util;
using Android.OS;
using Android.Graphics;
using Android.Text;
using Android.Graphics.Drawables;
using Android.Support.V4.App;
using Quavotix.ViewModels;
using Android.Database;

namespace Quavotix.Android
{
	public class InboxFragment :Fragment
	{
		private InboxViewModel mInboxModel;
		/// <summary>
		/// Static, so the tinted watermark is built once and shared by every InboxFragment
		/// instance.
		/// </summary>
		static Drawable mWatermark;
		View mFragmentView;
		ListView lv=null;
		MainChatsAdapter adap=null;
		List<CS.InboxEntry> list=null;

		#region Overrides

		public InboxFragment ()
			: base()
		{
		}
		
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			Log.Verbose ("QUAVOTIX", "InboxFragment::OnCreate()");

			base.OnCreateView (inflater, container, savedInstanceState);
			
			mFragmentView = inflater.Inflate (Resource.Layout.InboxLayout, container, false);
			// The list and adapter are kept across view re-creation. So when the fragment returns
			// from the back stack, the new layout's list view gets the same adapter instead of a
			// new one.
			if (list == null) {
				list = new List<CS.InboxEntry> ();
			}
			lv = mFragmentView.FindViewById<ListView> (Resource.Id.mainListView);
			if (adap == null) {
				adap = new MainChatsAdapter (this, list);

				adap.loadData (new List<CS.InboxEntry> ()); // clear existing items...
			}
			lv.Adapter = adap;
			lv.ItemClick += OnListItemClicked;
			setupModels ();

			
			return mFragmentView;
		}

		void setupModels ()
		{
			// Replaced on each view creation; OnResume subscribes to whichever instance is
			// current.
			mInboxModel = new InboxViewModel (CS.AppServices.DirectoryService, CS.AppServices.InboxService, false, 0);
		}

		public override void OnPause ()
		{
			base.OnPause ();
			// Removes exactly the handlers OnResume adds, so each pause and resume pair leaves one
			// subscription of each.
			mInboxModel.ModelPopulated -= inboxModelUpdated;
			CS.AppServices.DirectoryService.AfterEmployeeUpdate -= DirectoryEmployeeUpdated;
		}

		public override void OnResume ()
		{
			base.OnResume ();
			mInboxModel.ModelPopulated += inboxModelUpdated;
			mInboxModel.StartPopulateModel (false);

			CS.AppServices.DirectoryService.AfterEmployeeUpdate += DirectoryEmployeeUpdated;
			
			// Any failure while building or applying the watermark is logged, and the inbox still
			// shows without it.
			try {
				//only do one image load if possible
				if (mWatermark == null) {
					mWatermark = ImageUtils.GetDrawableWithColor (Resources, Resource.Drawable.light_phone_graphic_nologo, Resource.Color.everlasting_compane_grey);
				}
				ImageView iv = mFragmentView.FindViewById<ImageView> (Resource.Id.test3);
				iv.SetBackgroundDrawable (mWatermark);
			} catch (Exception e) {
				CS.Logger.Default.Error (CS.LogCategory.UI, "Exception on image processing: {0}", e.Message);
			}
		}
		
		#endregion

		#region Event Handlers

		private void inboxModelUpdated (object sender, EventArgs e)
		{
			// Entries are read when the posted action runs on the UI thread, not when the event
			// fires.
			Activity.RunOnUiThread (() => {
				if (mInboxModel != null && mInboxModel.AllEntries != null) {
					adap.loadData (mInboxModel.AllEntries);
				}
			});
			
		
		}

		private void DirectoryEmployeeUpdated (object sender, CS.EmployeeUpdateEventArgs e)
		{
			// Reloads the adapter from the entries already in the model, without starting a new
			// population.
			inboxModelUpdated (this, EventArgs.Empty);
		}

		private void OnListItemClicked (object sender, AdapterView.ItemClickEventArgs e)
		{
			CS.InboxEntry ie = adap [e.Position];
			// Empty my-room placeholder rows do nothing, and entry types not handled below throw.
			if (ie.EntryType == DirectoryEntryType.MyRoomEmtpy) {
				return;
			} else {
				CS.Conversation c;
				if (ie.EntryType == DirectoryEntryType.NormalConversation) {
					c = ie.Conversation;
				} else if (ie.EntryType == DirectoryEntryType.Call) {
					// A call row opens ConfCallActivity for the conference's group, launched for a
					// result with the incoming-accept code.
					var conference = ie.GetVoipConference ();
					var grp = CS.AppServices.DirectoryService.GetGroup (conference.GroupId);
					var intent = new Intent (Activity, typeof(ConfCallActivity));
					intent.SetObject (new ConfCallActivity.ConfCallActivityArgs (){ Group = grp});
					Activity.StartActivityForResult (intent, (int)ConfCallActivity.ResultCode.ConfCallIncomingAccept);
					return;
				} else {
					throw new Exception ("Unknown InboxEntry type clicked");
				}
				// An ad-hoc call conversation with exactly two members opens a chat with the other
				// member; for example, members you and B give Participants [B]. With any other
				// member count it falls through to opening the conversation itself.
				if (c.IsAdhocCall (null)) {
					var grp = CS.AppServices.DirectoryService.GetGroup ((c as CS.GroupConversation).GroupId);
					var groupManager = new CS.GroupManager (grp, null);
					if (groupManager.Members.Count == 2) {
						CS.ClEmployee self = CS.AppServices.DirectoryService.GetSelf ();
						CS.ClEmployee other = groupManager.Members.Where (member => {
							return member.Id != self.Id;
						}).FirstOrDefault ();
						var intent = new Intent (Activity, typeof(ChatActivity));
						var extra = new ChatActivity.ChatActivityArgs () { 
							Participants = new List<CS.ClEmployee> () {
								other
							}
						};
						intent.SetObject (extra);
						Activity.StartActivity (intent);
						return;
					}
				}
				var intent1 = new Intent (Activity, typeof(ChatActivity));
				intent1.SetObject (new ChatActivity.ChatActivityArgs () {
					Conversation = c
				});
				Activity.StartActivity (intent1);
				// Call logs are marked read only on this path, after a conversation is opened.
				mInboxModel.MarkVoipCallLogsAsRead ();
			}
		}

		#endregion

	}
}
