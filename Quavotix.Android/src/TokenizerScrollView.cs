/*
 * Shows the view model's selected section as a horizontal strip of tokens, one per selected
 * employee, invited contact or group, rebuilt whenever the model populates or its selection
 * changes. Each token is tagged from its entry's identity, and taps are mapped back to entries
 * through those tags. The first tap on an editable token highlights it, and a second tap on the
 * same token removes it from the selection. SetViewModel must be called before the view model
 * raises events for the strip to follow it.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;
using System.Linq;
using Quavotix.ViewModels;
using IxveZa;
using Android.Graphics;

namespace Quavotix.Android
{
	public class TokenizerScrollView : HorizontalScrollView
	{
		/// <summary>
		/// The only child of the scroll view; all token views are added here.
		/// </summary>
		private LinearLayout mContainer;
		private global::Android.Content.Context mContext;
		private LayoutInflater mLayoutInflater;
		private GroupPickerViewModel mViewModel;

		private const String TOKEN_TAG_PREFIX = "token_";
		private const String TOKEN_TAG_PREFIX_GROUP = "token_g_";


		private PickerDirectoryEntry mHighlightedEntry = null;

		public bool CanEdit = true;

		public TokenizerScrollView (global::Android.Content.Context context) : base (context)
		{
			mContext = context;
			Initialize ();
		}

		public TokenizerScrollView (global::Android.Content.Context context, IAttributeSet attrs) : base (context, attrs)
		{
			mContext = context;
			Initialize ();
		}

		public TokenizerScrollView (global::Android.Content.Context context, IAttributeSet attrs, int defStyle) : base (context, attrs, defStyle)
		{
			mContext = context;
			Initialize ();
		}

		private void Initialize()
		{
			mContainer = new LinearLayout (mContext);
			var parms = new LinearLayout.LayoutParams (ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			mContainer.LayoutParameters = parms;
			mContainer.Orientation = global::Android.Widget.Orientation.Horizontal;
			AddView (mContainer);
			mLayoutInflater = LayoutInflater.FromContext (mContext);
		}

		public void SetViewModel(GroupPickerViewModel viewModel)
		{
			mViewModel = viewModel;
			// Both events use the same handler, since either one may change what is selected.
			mViewModel.ModelPopulated += HandleModelPopulated;
			mViewModel.SelectStateChanged += HandleModelPopulated;
		}

		/// <summary>
		/// Rebuilds the tokens from a plain employee list without using the view model; device
		/// contacts become invite entries and everyone else becomes an employee entry.
		/// </summary>
		public void UpdateTokenList(List<ClEmployee> employees)
		{
			mContainer.RemoveAllViews ();

			var entries = employees.Select (delegate(ClEmployee e) {
				if(e is ClDeviceContact)
				{
					return new InviteDirectoryEntry((ClDeviceContact) e) as PickerDirectoryEntry;
				}
				else {
					return new EmployeeDirectoryEntry(e) as PickerDirectoryEntry;
				}
			}).ToList();
			AddTokens (entries);
		}

		void HandleModelPopulated (object sender, EventArgs e)
		{
			// The view model passes itself as sender, so events coming from it clear the
			// highlight. Internal redraws pass null so the highlight set by a tap survives.
			if(sender != null)
			{
				mHighlightedEntry = null;
			}
			mContainer.RemoveAllViews ();
			var entries = mViewModel.SelectedSection.Entries.Select (delegate(DirectoryEntry entry) {
				return entry as PickerDirectoryEntry;
			}).ToList();
			AddTokens (entries);
			MoveToLast ();
		}

		public void AddTokens(List<PickerDirectoryEntry> entries)
		{
			foreach (var directoryEntry in entries) {
				// Entries of any other type get no token.
				if(directoryEntry.EntryType == DirectoryEntryType.Employee || directoryEntry.EntryType == DirectoryEntryType.Invite){
					ClEmployee emp = ((EmployeeDirectoryEntry)directoryEntry).Employee;
					var tokenRoot = (RelativeLayout)mLayoutInflater.Inflate (Resource.Layout.Other_Token, null);
					tokenRoot.Tag = GetTag (emp);

					// The icon is set before the highlight styling, which swaps it for a check
					// mark when the token is highlighted.
					SetIcon (tokenRoot, emp);

					var nameLabel = tokenRoot.FindViewById<TextView> (Resource.Id.label);
					nameLabel.SetTypeface (TypefaceType.Regular);
					nameLabel.Text = emp.GetDisplayName (ClPersonNameFormat.FirstLastInitial, false);
					SetTokenBackgroundColor (tokenRoot, emp, mHighlightedEntry != null && mHighlightedEntry.Equals(directoryEntry));
                    // Entries that cannot be edited are dimmed, and HandleClick never highlights
                    // them, so they cannot be removed from the strip.
                    if (!directoryEntry.Editable)
                        tokenRoot.Alpha = 0.5f;

					mContainer.AddView (tokenRoot);
					tokenRoot.Click += HandleClick;
				}
				else if(directoryEntry.EntryType == DirectoryEntryType.Group) {
					ClGroup grp = ((GroupDirectoryEntry)directoryEntry).Group;
					var tokenRoot = (RelativeLayout)mLayoutInflater.Inflate (Resource.Layout.Other_Token, null);
					tokenRoot.Tag = GetTag (grp);

					var icon = tokenRoot.FindViewById<View> (Resource.Id.icon);
					icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.gicon);

					var nameLabel = tokenRoot.FindViewById<TextView> (Resource.Id.label);
					nameLabel.SetTypeface (TypefaceType.Regular);
					nameLabel.Text = grp.GetDisplayName (null);
					SetTokenBackgroundColor (tokenRoot, grp, mHighlightedEntry != null && mHighlightedEntry.Equals(directoryEntry));
                    if (!directoryEntry.Editable)
                        tokenRoot.Alpha = 0.5f;

					mContainer.AddView (tokenRoot);
					tokenRoot.Click += HandleClick;
				}
			}
		}

		private void SetIcon(View view, ClEmployee emp)
		{
			var icon = view.FindViewById<View> (Resource.Id.icon);
			if (emp.IsConfirmed) {
				// Confirmed employees show available or away presence. Unconfirmed ones show one
				// icon if they have a phone number and another if not.
				var presence = emp.GetPresence (null);
				if (presence.State == PresenceState.Available) {
					icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.picker_token_presence_available);
				} else {
					icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.picker_token_presence_away);
				}
			} else if (!string.IsNullOrEmpty (emp.PhoneNumber)) {
				icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.sicon);
			} else {
				icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.eicon);
			}
		}

		/// <summary>
		/// A highlighted token gets the active bottom border and a check-mark icon, marking that
		/// the next tap will remove it.
		/// </summary>
		private void SetTokenBackgroundColor(View view, ClEmployee emp, bool highlight)
		{
			View bottomBorder = view.FindViewById<View> (Resource.Id.bottom_border);
			if (!highlight) {
				bottomBorder.SetBackgroundDrawable (Resources.GetDrawable (Quavotix.Android.Resource.Drawable.picker_token_bottom_border));

			} else {
				bottomBorder.SetBackgroundDrawable (Resources.GetDrawable (Quavotix.Android.Resource.Drawable.picker_token_bottom_border_active));
				var icon = view.FindViewById<View> (Resource.Id.icon);
				icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.button_check_toggle_on);
			}
		}

		private void SetTokenBackgroundColor(View view, ClGroup group, bool highlight)
		{
			View bottomBorder = view.FindViewById<View> (Resource.Id.bottom_border);
			if (!highlight) {
				bottomBorder.SetBackgroundDrawable (Resources.GetDrawable (Quavotix.Android.Resource.Drawable.picker_token_bottom_border));

			} else {
				bottomBorder.SetBackgroundDrawable (Resources.GetDrawable (Quavotix.Android.Resource.Drawable.picker_token_bottom_border_active));
				var icon = view.FindViewById<View> (Resource.Id.icon);
				icon.SetBackgroundResource (Quavotix.Android.Resource.Drawable.button_check_toggle_on);
			}
		}

		void HandleClick (object sender, EventArgs e)
		{
			// The tag was set by GetTag when the token was built, so it identifies which entry was
			// tapped.
			String tag = (String)((RelativeLayout)sender).Tag;
			// A second tap on the highlighted token removes it. A tap on another token moves the
			// highlight there.
			if (mHighlightedEntry != null && IsEntryMatchTag (mHighlightedEntry, tag)) {
				mViewModel.RemoveSelected (mHighlightedEntry);
				mHighlightedEntry = null;
				HandleModelPopulated (null, null);
			} else {
				var entry = mViewModel?.SelectedSection.Entries.Select (delegate(DirectoryEntry e1) {
					return e1 as PickerDirectoryEntry;
				}).Where(delegate(PickerDirectoryEntry e1) {
					return IsEntryMatchTag (e1, tag);
				}).FirstOrDefault();
				if (entry != null && entry.Editable) {
					mHighlightedEntry = entry;
					HandleModelPopulated (null, null);
				}
			}
		}


		private Boolean IsEntryMatchTag(PickerDirectoryEntry entry, String tag)
		{
			// Any entry that is not an employee entry is treated as a group entry.
			if (entry is EmployeeDirectoryEntry) {
				return GetTag (((EmployeeDirectoryEntry)entry).Employee).Equals (tag);
			} else {
				return this.GetTag (((GroupDirectoryEntry)entry).Group).Equals (tag);
			}
		}

		public void MoveToLast()
		{
			// Posted so the scroll happens after the tokens just added have been laid out, keeping
			// the newest token in view.
			Post(() => { FullScroll(global::Android.Views.FocusSearchDirection.Right); });
		}

		private String GetTag(ClEmployee emp)
		{
			// Employees are keyed by their unique hash and groups by their id. The separate
			// prefixes keep the two kinds of tag apart.
			return TOKEN_TAG_PREFIX + emp.UniqueHash ();
		}

		private String GetTag(ClGroup group)
		{
			return TOKEN_TAG_PREFIX_GROUP + group.Id;
		}
	}
}
