using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using IxveZa;

namespace Quavotix.Android
{
	/// <summary>
	/// Inbox rows: conversations, running conferences and call logs, all in the one row layout.
	/// </summary>
	public class MainChatsAdapter : BaseAdapter<InboxEntry>
	{
		Fragment fragment;
		List<InboxEntry> items;

		public MainChatsAdapter (Fragment fragment, List<InboxEntry> items)
		{
			this.fragment = fragment;
			this.items = items;
		}

		#region implemented abstract members of BaseAdapter

		public override long GetItemId (int position)
		{
			return position;
		}

		public override InboxEntry this [int position] {
			get { return items [position]; }
		}

		public override int Count {
			get { return items.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			// Every entry kind shares the inbox_content layout, so any recycled row fits any
			// entry.
			var view = convertView ?? fragment.Activity.LayoutInflater.Inflate (Resource.Layout.inbox_content, null);
			view.UpdateInboxContent (items [position]);
			return view;
		}

		#endregion

		public void loadData (List<InboxEntry> data)
		{
			// The list is kept as given, not copied.
			items = data;
			this.NotifyDataSetChanged ();
		}
	}
}
