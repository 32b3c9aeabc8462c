/*
 * Supplies grid cells for conference call participants. loadData installs a list and asks the grid
 * to redraw, Count reports the size of that list, and GetView fills each cell, marking a
 * participant as an owner when its employee is among the owners of the group passed to the
 * constructor.
 */
using System;
using Android.Content;
using Java.Lang;
using Android.Database;
using Android.Net;
using Android.Provider;
using Android.Views;
using System.Linq;
using System.Collections.Generic;
using Android.Widget;
using IxveZa;
using Android.Graphics;
using Quavotix.ViewModels;

namespace Quavotix.Android
{
	public class ConfCallParticipantsGridAdapter : ArrayAdapter 
	{
		List<DirectoryEntry> entries = new List<DirectoryEntry>();
		private Context context;
		private GroupManager mGroupManager;
		
		public ConfCallParticipantsGridAdapter (Context context, ClGroup group) : base(context,0)
		{
			this.context = context;
			mGroupManager = new GroupManager (group, null);
		}

		public override int Count
		{
			get { return entries.Count; }
		}

		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			DirectoryEntry currentEntry = GetParticipant (position);

			View rowView = convertView;
			if (rowView == null)
			{
				var inflater     = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
				rowView          = inflater.Inflate(Resource.Layout.ConfCallParticipantGridItem, parent, false);
			}

			// Only ConferenceParticipantEntry rows can be owners; any other entry is drawn with
			// isOwner false.
			bool isOwner = false;
			if (currentEntry is ConferenceParticipantEntry)
			{
				isOwner = mGroupManager.Owners.Contains(((ConferenceParticipantEntry)currentEntry).Employee);
			}

			ViewHelper.UpdateConfCallParicipantContent (rowView, currentEntry, isOwner);
			return rowView;
		}

		private DirectoryEntry GetParticipant (int position)
		{
			return entries [position];
		}

		public void loadData (List<DirectoryEntry> data)
		{
			// The caller's list is kept by reference, so later changes to it show in the next
			// redraw.
			entries = data;
			NotifyDataSetChanged ();
		}
	}
}
