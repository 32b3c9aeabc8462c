/*
 * Feeds a chat list view with conversation messages and picks one of three row layouts for each:
 * other people's messages, the signed-in employee's own messages, and system entries such as
 * conference call logs. loadData merges incoming messages into the held list, drops unsupported
 * kinds, sorts by send time and asks the list to redraw. GetView then fills each row, and when it
 * reaches the last row it asks the owning ChatActivity to load more chats.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics.Drawables;
using IxveZa;

namespace Quavotix.Android
{
	internal class ChatAdapter : BaseAdapter<ConversationMessageBase>
	{
		public List<ConversationMessageBase> items;
		ChatActivity context;
		/// <summary>
		/// Read once at construction. Its Id is compared as a string with each message's AuthorId
		/// to decide whether the own-message layout is used.
		/// </summary>
		ClEmployee selfEmployee;

		/// <summary>
		/// Android expects view type ids to run from 0 to ViewTypeCount minus 1, so adding a type
		/// also means raising ViewTypeCount.
		/// </summary>
		static int TYPE_CHAT_MESSAGE = 0;
		static int TYPE_CHAT_MESSAGE_ME = 1;
		static int TYPE_CHAT_MESSAGE_META = 2;

		public ChatAdapter (ChatActivity context)
		{
			this.context = context;
			this.items = new List<ConversationMessageBase> ();
			this.selfEmployee = AppServices.DirectoryService.GetSelf();
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override ConversationMessageBase this [int position] {  
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override int GetItemViewType (int position)
		{
			var item = items [position];
			if (UserMessageShell.IsUserCompatibleType (item)) {
				if (item.AuthorId == selfEmployee.Id.ToString ()) {
					return TYPE_CHAT_MESSAGE_ME;
				} else {
					return TYPE_CHAT_MESSAGE;
				}
			} else {
				return TYPE_CHAT_MESSAGE_META;
			}
		}

		public override int ViewTypeCount {
			get {
				return 3;
			}
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			var item = items[position];
			var view = convertView;
			var itemType = GetItemViewType (position);
			// A row is inflated only when no view is recycled. The list recycles rows by view
			// type, so a reused convertView already has the layout that matches itemType.
			if (view == null) {
				if (itemType == TYPE_CHAT_MESSAGE) {
					view = context.LayoutInflater.Inflate(Resource.Layout.ConversationMessage, null);
				} else if (itemType == TYPE_CHAT_MESSAGE_ME) {
					view = context.LayoutInflater.Inflate(Resource.Layout.ConversationMessageMe, null);
				} else if (itemType == TYPE_CHAT_MESSAGE_META) {
					view = context.LayoutInflater.Inflate(Resource.Layout.ConversationMessageMeta, null);
				}
			}

			var date = item.DateSent;
			date = date.ToLocalTime();

			// Meta rows have only a text label, so they return here before any author or image is
			// set.
			if (itemType == TYPE_CHAT_MESSAGE_META) {
				if (SystemConfMessage.IsLogType(item)) {
					var loggedConf = item as SystemConfMessage;
					var type = ChatViewModel.GetTypeOfConferencCall (context.mConversation, loggedConf);
					var text = ChatViewModel.TextOfConferenceCallLog (type, context.mConversation, loggedConf);

					view.FindViewById<TextView> (Resource.Id.textLbl).Text = text + " | " + date.ToShortDateString () + " " + date.ToShortTimeString ();
				} else {
					view.FindViewById<TextView> (Resource.Id.textLbl).Text = item.GetText () + " | " + date.ToShortDateString () + " " + date.ToShortTimeString ();
				}
				return view;
			}

			var textLbl = view.FindViewById<TextView> (Resource.Id.textLbl);
			textLbl.SetTypeface (TypefaceType.Regular);
			view.FindViewById<TextView> (Resource.Id.textLbl).Text = item.GetText ();

			var employee = AppServices.DirectoryService.GetEmployeeOrUnknownEmployeeById (item.AuthorId);
			var empName = "";
			if (employee != null) {
				empName = employee.GetDisplayName ();
			}
				
			view.FindViewById<TextView> (Resource.Id.authorLbl).Text = empName + " | " + date.ToShortDateString() + " " + date.ToShortTimeString();

			ProfileImageView imageView = view.FindViewById<ProfileImageView> (Resource.Id.image);
			if (itemType == TYPE_CHAT_MESSAGE_ME) {
				imageView.ShowPresence = false;
			}

			imageView.UpdateEmployee (employee, true);

			// Binding the final row is what triggers the activity to load more chats, so this runs
			// every time the last row is drawn.
			if (position == items.Count () - 1) {
				context.loadMoreChats ();
			}

			return view;
		}

		bool IsMessageSupported (ConversationMessageBase message)
		{
			if (UserMessageShell.IsUserCompatibleType (message) ||
				SystemTextMessage.IsType (message) ||
				SystemConfMessage.IsType (message) ||
				SystemGroupMessage.IsType (message)) {
				return true;
			} else {
				return false;
			}
		}

		void SetBitmap(string elementId, View parent, Bitmap bitmap)
		{
			var cachedImageView = (ImageView)parent.FindViewWithTag (elementId);
			if (cachedImageView != null) {
				cachedImageView.SetImageBitmap (bitmap);
			}
		}

		/// <summary>
		/// Merges by equality: a message already held is replaced in place and a new one is
		/// appended. For example, with items [A at 10:00] and data [B at 9:00, A'] where A' equals
		/// A, the merged list [A', B] is filtered and sorted to [B, A']. Empty data leaves modified
		/// false, so nothing is rebuilt or redrawn.
		/// </summary>
		public void loadData (List<ConversationMessageBase> data)
		{
			var messageList = this.items.ToList();
			bool modified = false;
			foreach (var m in data) {
				modified = true;
				if (!messageList.Contains (m)) {
					messageList.Add (m);
				} else {
					var index = messageList.IndexOf (m);
					messageList [index] = m;
				}
			}

			if (modified) {
				var messages = messageList.Where (m => IsMessageSupported (m)).OrderBy (o => o.DateSent).ToList ();
				this.items = messages;
				NotifyDataSetChanged ();
			}
		}
	}
}
