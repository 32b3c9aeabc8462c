/*
 * Extension methods that bind model entries into row views, for inbox, directory, group, picker,
 * conference and profile rows. Each one finds child views by resource id, then sets their text,
 * typeface, colors, visibility and images. The inbox binder resets its styling before applying
 * state-dependent overrides, so a recycled row carries nothing over. The inbox binder and the
 * profile-picture loader store a token in view.Tag, and their asynchronous work only touches the
 * view while that token still matches. Other members style a SearchView and enlarge a TextView's
 * font to fill its width.
 */
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using System;
using System.Linq;
using IxveZa;
using System.Threading;
using Quavotix.ViewModels;
using System.Timers;
using Android.App;

namespace Quavotix.Android
{
    public static class ViewHelper
    {
		/// <summary>
		/// Prefix of the ImageView tag set in UpdateWithProfilePicture; the image callback compares
		/// the tag to drop results meant for an earlier bind.
		/// </summary>
		private const string IMAGE_TAG_PREFIX = "img_";
		/// <summary>
		/// Incremented on every inbox bind so each bind's tag is distinct, even when the same entry
		/// is bound again.
		/// </summary>
		static int sInboxBinds;
        #region common

        #region inbox views
        //inbox
        public static void UpdateInboxContent(this View view, InboxEntry entry)
        {
			TextView titleTextView = (TextView)view.FindViewById(Resource.Id.InboxID);
			ImageView profileImage = (ImageView)view.FindViewById(Resource.Id.ProfilePhoto);
            View browseIndicator = view.FindViewById(Resource.Id.BrowseIndicator);
			TextView timeStampView = (TextView)view.FindViewById(Resource.Id.LastMessageTimeStamp);
			View statusBar = view.FindViewById(Resource.Id.StatusBar);
			ImageView statusImageView = (ImageView)view.FindViewById (Resource.Id.InboxStatusImage);
			TextView statusTextView = (TextView)view.FindViewById (Resource.Id.StatusTextView);
			TextView subtitleView = (TextView)view.FindViewById (Resource.Id.InboxStatusText);
            // The tag ties this row to this bind; the conference timer below compares against it
            // and stops once the row is bound again, even to the same entry.
            string tag = "inbox_" + entry.GetHashCode() + "_" + (++sInboxBinds);
            view.Tag = tag;
            int statusBarIconId = Resource.Drawable.arrowincoming;
			int statusBackgroundColor = Resource.Color.light_gray_text;

            //customize our inbox top bar to look different
            statusTextView.SetTextColor(view.Context.Resources.GetColor(Resource.Color.light_gray_text));
            view.SetBackgroundColor(view.Context.Resources.GetColor(Resource.Color.quavotix_gray));
			TextViewExtensions.SetTypeface(titleTextView, TypefaceType.BoldCondensed);
			titleTextView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.text_black));
			titleTextView.TextSize = 18;

			TextViewExtensions.SetTypeface(subtitleView, TypefaceType.Regular);
			subtitleView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.text_gray));
			subtitleView.TextSize = 14;

			TextViewExtensions.SetTypeface(timeStampView, TypefaceType.Regular);
			timeStampView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.text_gray));
			timeStampView.TextSize = 11;

			TextViewExtensions.SetTypeface(statusTextView, TypefaceType.Italic);
			statusTextView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.text_gray));
			statusTextView.TextSize = 14;
			
			// Visibility is reset because a recycled row may have shown a conference or call
			// status bar before.
			browseIndicator.Visibility = ViewStates.Invisible;
			statusBar.Visibility = ViewStates.Gone;

			subtitleView.SetMaxLines (2);
			subtitleView.Text = "";

			// Any of these may be null. The branches below apply conference, then call, then
			// message, so later ones win: an entry with both a conference and a last message shows
			// the message text in the subtitle.
			ConversationMessageBase lastMessage = entry.GetConversationLastMessage ();
			VoipConference conf = entry.GetVoipConference ();
			VoipCallLogEntry call = entry.GetVoipCallLog ();
			Conversation conv = entry.Conversation;
		    profileImage.Visibility = ViewStates.Gone;
            titleTextView.Text = entry.GetTitle();

			timeStampView.Text = entry.RecentTime.DateTimeToString(true);

			if (entry.IsUnread ()) {
                browseIndicator.Visibility = ViewStates.Visible;
                titleTextView.SetTextColor(view.Context.Resources.GetColor(Resource.Color.white));
                timeStampView.SetTextColor(view.Context.Resources.GetColor(Resource.Color.white));

			} else {
                browseIndicator.Visibility = ViewStates.Invisible;
			}

			if (conf != null) {
				statusBar.Visibility = ViewStates.Visible;
				subtitleView.SetMaxLines (1);
				statusTextView.Text = conf.StateToString ();

				TextViewExtensions.SetTypeface(subtitleView, TypefaceType.BoldCondensed);
				subtitleView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.text_gray));
				subtitleView.TextSize = 12;
				subtitleView.Text = conf.DetailToString ();

				// The outgoing arrow marks conferences whose author is the current user; other
				// conferences keep the incoming arrow set above.
				if (conf.Author.EmployeeId == AppServices.DirectoryService.GetSelf().Id) {
					statusBarIconId = Resource.Drawable.ArrowOutgoing;
				}
				// A conference that is not expired gets the orange highlight on a white
				// background, overriding the unread colors and hiding the browse indicator even
				// for unread entries.
				if (conf.State != VoipConferenceState.Expired) {
					statusBackgroundColor = Resource.Color.quavotix_orange;
                    titleTextView.SetTextColor(view.Context.Resources.GetColor(Resource.Color.quavotix_orange));
                    view.SetBackgroundColor(view.Context.Resources.GetColor(Resource.Color.text_white));
					statusTextView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.quavotix_orange));
					subtitleView.SetTextColor (view.Context.Resources.GetColor (Resource.Color.quavotix_orange));
                    browseIndicator.Visibility = ViewStates.Invisible;
					timeStampView.SetTextColor(view.Context.Resources.GetColor(Resource.Color.quavotix_orange));

					// The timestamp becomes the time since StartTime, for example a start 1 h 2
					// min 5 s ago shows "01:02:05"; the hh part holds only the hours component, so
					// whole days are not shown.
					Action updateTimeStamp = delegate {
						TimeSpan duration = DateTime.UtcNow.Subtract (conf.StartTime);
						timeStampView.Text = duration.ToString(@"hh\:mm\:ss");
					};

					var timer = new System.Timers.Timer (1000);
					// Run once now so the elapsed time shows before the first tick one second
					// later.
					updateTimeStamp ();
					// The timer disposes itself when the row was bound again (tag changed or
					// cleared) or the conference got an end time; otherwise it keeps running for
					// the life of the row.
					timer.Elapsed += delegate(object sender, ElapsedEventArgs e) {
						if (view.Tag!=null && view.Tag.Equals(tag)) {
							if (!conf.EndTime.HasValue) {
								// Elapsed fires off the UI thread, so the text update is posted to
								// the view rather than run here.
								view.Post (updateTimeStamp);
							} else {
								timer.Dispose();
							}
						} else {
							timer.Dispose();
						}
					};
					timer.Start ();

				}
			}

			// Outgoing, incoming and missed calls pick their arrow; any other call type keeps the
			// icon chosen earlier. The call text replaces a conference state text if both exist.
			if (call != null) {
				statusBar.Visibility = ViewStates.Visible;
				subtitleView.SetMaxLines (1);

                if (call.CallType == CallType.Outgoing)
                {
                    statusBarIconId = Resource.Drawable.ArrowOutgoing;
                }
                else if (call.CallType == CallType.Incoming)
                {
					statusBarIconId = Resource.Drawable.arrowincoming;
				}else if (call.CallType == CallType.Missed)
                {
					statusBarIconId = Resource.Drawable.ArrowMissed;
				}

				statusTextView.Text = call.ToString();
			}

			// Subtitle rule: message text wins; with no message and no conference it is cleared;
			// with a conference and no message it keeps the conference detail.
			if (lastMessage != null) {
				subtitleView.Text = ChatViewModel.StringForChat (lastMessage);
			} else if (conf == null) {
				subtitleView.Text = string.Empty;
			}

            // The icon is tinted with the chosen color id: orange for an active conference, light
            // gray otherwise.
            statusImageView.SetBackgroundDrawable (ImageUtils.GetDrawableWithColor (view.Resources, statusBarIconId, statusBackgroundColor)); 
        }
        #endregion

		#region directory section header
	    public static void UpdateDirectorySectionHeader(this View view, SectionHeaderDirectoryEntry entry) {
			TextView headerTextView = view.FindViewById<TextView>(Resource.Id.DirectorySectionTitle);
			headerTextView.Text = entry.SectionTitle;
		}
		#endregion

		#region directory empty
	    public static void UpdateDirectoryEmptyContent(this View view, EmptyStateDirectoryEntry entry) {
		    ImageView directoryImageView = view.FindViewById<ImageView>(Resource.Id.DirectoryEmptyImageView);
			TextView directoryTextView = view.FindViewById<TextView>(Resource.Id.DirectoryEmptyTextView);

			// Two groups of empty-state types choose the image and text; any other type leaves the
			// views as the previous bind left them.
			if (entry.EntryType == DirectoryEntryType.EmptyCoworker || entry.EntryType == DirectoryEntryType.EmployeeEmpty) {
			    directoryImageView.SetImageResource(Resource.Drawable.globe);
				directoryTextView.Text = "Invite your Coworkers";
			} else if (entry.EntryType == DirectoryEntryType.EmptyContacts || entry.EntryType == DirectoryEntryType.EmptyFavorites
				|| entry.EntryType == DirectoryEntryType.GroupEmpty || entry.EntryType == DirectoryEntryType.JoinGroupEmpty) {
                directoryImageView.SetImageResource(Resource.Drawable.book);
				directoryTextView.Text = "Organize Contacts into Rooms";
			}
		}
		#endregion

		#region directory group
		public static void UpdateDirectoryGroupContent(this View view, GroupDirectoryEntry entry) {
			view.SetBackgroundColor (view.Resources.GetColor (Resource.Color.quavotix_gray));
			// A new GroupManager is built on every bind and supplies the display name, member
			// count and member string.
			GroupManager groupManager = new GroupManager (entry.Group, null);

			TextView groupNameTextView = view.FindViewById<TextView >(Resource.Id.GroupName);
			TextViewExtensions.SetTypeface(groupNameTextView, TypefaceType.Condensed);
			groupNameTextView.SetTextColor (view.Resources.GetColor (Resource.Color.text_black));
			groupNameTextView.TextSize = 18;
			groupNameTextView.Text = groupManager.Group.GetDisplayName();

			TextView groupMembersTextView = view.FindViewById<TextView>(Resource.Id.GroupMembers);
			TextViewExtensions.SetTypeface(groupMembersTextView, TypefaceType.Condensed);
			groupMembersTextView.SetTextColor (view.Resources.GetColor (Resource.Color.text_gray));
			groupMembersTextView.TextSize = 12;
			groupMembersTextView.Text = string.Format ("{0} member(s): {1}", groupManager.Members.Count, groupManager.MembersToString ());
			
			// The cast needs the row to be inflated with an Activity context; any other context
			// throws InvalidCastException.
			Activity activity = (Activity)view.Context;
			EmployeeImageGridView gridView = view.FindViewById<EmployeeImageGridView> (Resource.Id.GroupProfileListView);
            // Only some layouts contain the member image grid; when it is there it gets a new
            // adapter on every bind.
            if (gridView != null)
            {
                gridView.Adapter = new EmployeeImageGridViewAdapter(activity, groupManager.Members.ToArray());
            }
		}
		#endregion

        #region directory employee
        public static void UpdateDirectoryEmployeeContent(this View view, EmployeeDirectoryEntry entry, bool darkBackground = true, bool seperatePresenceDot = true) {
            ClEmployee employee = entry.Employee;
            
            view.SetBackgroundColor(view.Resources.GetColor(Resource.Color.quavotix_gray));

            TextView nameView = view.FindViewById<TextView>(Resource.Id.EmployeeName);
            TextViewExtensions.SetTypeface(nameView, TypefaceType.Condensed);
			nameView.SetTextColor (view.Resources.GetColor (Resource.Color.text_black));
			nameView.TextSize = 18;
            nameView.Text = employee.GetDisplayName();

            TextView titleView = view.FindViewById<TextView>(Resource.Id.EmployeeTitle);
            TextViewExtensions.SetTypeface(titleView, TypefaceType.Regular);
            titleView.SetTextColor(view.Resources.GetColor(Resource.Color.text_gray));
			titleView.TextSize = 15;
            titleView.Text = employee.GetDisplayTitle();

            // The presence indicator is always hidden here whenever the layout has one.
            View presenceIndicatorView = view.FindViewById<View>(Resource.Id.EmployeePresenceIndicator);
			if (presenceIndicatorView != null) {
				presenceIndicatorView.Visibility = ViewStates.Gone;
			}
			// The profile prompt appears only on the current user's own row while the profile is
			// incomplete, and it replaces the title text.
			View editProfilePromptView = view.FindViewById<View> (Resource.Id.EmployeeProfilePromptShadow);
			if (editProfilePromptView != null) {
				editProfilePromptView.Visibility = ViewStates.Gone;
                ClEmployee self = AppServices.DirectoryService.GetSelf();
                if(employee.Id == self.Id && !employee.IsProfileComplete()){
                    titleView.Text = "";
                    editProfilePromptView.Visibility = ViewStates.Visible;
                }
			}

            Button callButton =  view.FindViewById<Button>(Resource.Id.BtnCall);
            Button chatButton = view.FindViewById<Button>(Resource.Id.BtnChat);
            // Both buttons exist only in some layouts; the code skips this block unless both are
            // found.
            if (callButton != null && chatButton != null)
            {
                if (employee.IsQuavotixTeam())
                {
                    callButton.Visibility = ViewStates.Invisible;
                    chatButton.Visibility = ViewStates.Invisible;
                }
                else if (employee.IsSmsOnlyUser())
                {
                    // SMS-only users can be called but not chatted with.
                    callButton.Visibility = ViewStates.Visible;
                    chatButton.Visibility = ViewStates.Invisible;
                }
                else
                {
                    callButton.Visibility = ViewStates.Visible;
                    chatButton.Visibility = ViewStates.Visible;
                }
                // Calling is disabled and dimmed to 40% for unconfirmed employees unless they are
                // SMS-only; the enabled state is set even when the button is hidden.
                if (!employee.IsConfirmed && !employee.IsSmsOnlyUser()) 
                {
                    callButton.Enabled = false;
                    callButton.Alpha = 0.4f;
                }
                else
                {
                    callButton.Enabled = true;
                    callButton.Alpha = 1.0f;
                }
            }
            ProfileImageView imageView = view.FindViewById<ProfileImageView>(Resource.Id.EmployeeProfilePicture);
            // The picture is always loaded rounded.
            imageView.UpdateEmployee(entry.Employee, true);
        }
		#endregion

		#region directory group member
		public static void UpdateGroupMemberContent(this View view, ClEmployee employee, GroupManager groupManager) {
			// Reuses the employee binder for name, title, buttons and picture, then adds the
			// organizer and external labels.
			UpdateDirectoryEmployeeContent (view, new EmployeeDirectoryEntry (employee), false, false);

			View organizerText = view.FindViewById<View> (Resource.Id.GroupMemberOrganizer);
			View departureText = view.FindViewById<View> (Resource.Id.GroupMemberDeparture);

			// The organizer label depends on membership in the manager's Owners; the departure
			// label depends on IsExternal.
			if (groupManager.Owners.Contains(employee)) {
				organizerText.Visibility = ViewStates.Visible;
			} else {
				organizerText.Visibility = ViewStates.Gone;
			}

			if (employee.IsExternal()) {
				departureText.Visibility = ViewStates.Visible;
			} else {
				departureText.Visibility = ViewStates.Gone;
			}
		}
		#endregion


		#region directory / group / employee picker
        public static void UpdatePickerContent(this View view, PickerDirectoryEntry entry, GroupPickerViewModel viewModel, bool showRadioButton = true)
        {
            View radioButton = view.FindViewById<View>(Resource.Id.SelectBtn);

            // Employee and Invite entries are cast with as to EmployeeDirectoryEntry and bound
            // through the employee binder, with darkBackground false.
            if (entry.EntryType == DirectoryEntryType.Employee || entry.EntryType == DirectoryEntryType.Invite) {
				EmployeeDirectoryEntry employeeEntry = entry as EmployeeDirectoryEntry;
				view.UpdateDirectoryEmployeeContent(employeeEntry, false);

				// Invites show the delivery name as the title; when first and last names are both
				// blank, the email address moves into the name label.
				if (entry.EntryType == DirectoryEntryType.Invite) {
					TextView titleView = view.FindViewById<TextView > (Resource.Id.EmployeeTitle);
					titleView.Text = employeeEntry.Employee.GetInviteDeliverName ();

					if (string.IsNullOrWhiteSpace (employeeEntry.Employee.FirstName) && string.IsNullOrWhiteSpace (employeeEntry.Employee.LastName)) {
						//make email address the bigger and first label
						TextView nameView = view.FindViewById<TextView > (Resource.Id.EmployeeName);
						nameView.Text = employeeEntry.Employee.EmailAddress;
					}
				}
			}
			else if(entry.EntryType == DirectoryEntryType.Group) {
                GroupDirectoryEntry groupEntry = entry as GroupDirectoryEntry;
                view.UpdateDirectoryGroupContent(groupEntry);
            } 

            // The radio button reflects whether the entry is editable and selected; rows the view
            // model will not add are dimmed to 60%.
            radioButton.Enabled = entry.Editable;
            radioButton.Selected = entry.Selected;
            if (viewModel.CanAddSelected(entry)) {
				view.Alpha = 1.0f;
			} else {
				view.Alpha = 0.6f;
			}

			if (showRadioButton) {
				radioButton.Visibility = ViewStates.Visible;
			} else {
				radioButton.Visibility = ViewStates.Gone;
			}
        }
        #endregion

        public static void UpdateNuxInviteEntryContent(this View view, EmployeeDirectoryEntry entry) {
			
			// Fills the NUX invite row with the invite's email and its editable and selected
			// state.
			View radioButton = view.FindViewById<View> (Resource.Id.NuxInviteRadioButton); 

			TextView email = view.FindViewById<TextView> (Resource.Id.NuxInviteEmail);
			email.Text = entry.Employee.EmailAddress;

			radioButton.Enabled = entry.Editable;
			radioButton.Selected = entry.Selected;
        }

        #endregion

		#region conference call
		/// <summary>
		/// Binds one conference section row: title styling, then the participant grid is filled
		/// with the section's entries.
		/// </summary>
		public static void UpdateConfCallSectionContent(this View view, DirectorySection section, ClGroup group) {

			TextView titleView = view.FindViewById<TextView>(Resource.Id.ParticipantSectionTitle);
			TextViewExtensions.SetTypeface (titleView, TypefaceType.BoldCondensed);
			titleView.SetTextColor (view.Resources.GetColor (Resource.Color.text_gray));
			titleView.TextSize = 14;

			FullHeightGridView gridView = view.FindViewById<FullHeightGridView> (Resource.Id.ConfCallParticipantsGridView);

			// The grid adapter is created once per grid and reused on later binds, so the group
			// passed at creation stays with it.
			if(gridView.Adapter == null) {
				gridView.Adapter = new ConfCallParticipantsGridAdapter(view.Context, group);
			} 

			// The participant grid is set to three columns.
			gridView.SetNumColumns (3);

			((ConfCallParticipantsGridAdapter)gridView.Adapter).loadData (section.Entries);

			titleView.Text = section.Title;
		}

		/// <summary>
		/// Only ConferenceParticipantEntry values fill the image and text; for other entry types,
		/// only the styling reset and the hidden progress marker apply.
		/// </summary>
		public static void UpdateConfCallParicipantContent(this View view, DirectoryEntry entry, bool organizer) {
			ProfileImageView profileImageView = (ProfileImageView)view.FindViewById (Resource.Id.ConfCallParticipantImage);
            ImageView imageViewStateInvited = (ImageView)view.FindViewById (Resource.Id.ConfCallStateInvitedImage);
			View stateInProgress = view.FindViewById (Resource.Id.ConfCallStateInProgress);
			stateInProgress.Visibility = ViewStates.Invisible;
			TextView nameView = view.FindViewById<TextView> (Resource.Id.ConfCallParticipantName);
			TextViewExtensions.SetTypeface(nameView, TypefaceType.Regular);
			nameView.SetTextColor (view.Resources.GetColor (Resource.Color.text_black));
			nameView.TextSize = 12;
			TextView detailsView = view.FindViewById<TextView> (Resource.Id.ConfCallParticipantDetails);
			TextViewExtensions.SetTypeface(detailsView, TypefaceType.Regular);
			detailsView.SetTextColor (view.Resources.GetColor (Resource.Color.text_gray));
			detailsView.TextSize = 12;

			if (entry is ConferenceParticipantEntry) {
                //Get Employee
				profileImageView.Visibility = ViewStates.Visible;
                imageViewStateInvited.Visibility = ViewStates.Invisible;

				ConferenceParticipantEntry participantEntry = entry as ConferenceParticipantEntry;
				ClEmployee employee = participantEntry.Employee;

				profileImageView.UpdateEmployee (employee, true);

				nameView.Text = employee.GetDisplayName();
				// A display name of "Unknown" is replaced with the formatted phone number.
				if (nameView.Text == "Unknown") {
					nameView.Text = employee.PhoneNumber.GetPrettyPhoneNumber ();
				}

				detailsView.Text = employee.GetDisplayTitle ();
				// An empty title falls back to the phone number; a title of just "@" is blanked.
				if (String.IsNullOrWhiteSpace (detailsView.Text)) {
					detailsView.Text = employee.PhoneNumber.GetPrettyPhoneNumber();
				} else if (detailsView.Text.Equals("@")) { //title not set, just company
					detailsView.Text = "";
				}

				// For the organizer, the details text becomes the organizer string in the
				// active-status color, and the progress marker is shown.
				if (organizer) {
					detailsView.SetTextColor (view.Resources.GetColor (Resource.Color.quavotix_status_active));
					detailsView.SetText (Resource.String.conf_organizer);
					stateInProgress.Visibility = ViewStates.Visible;
				}
				
			}
		}
		#endregion

		#region profile

		//PROFILE PAGE

		public static void UpdateProfilePageSectionHeaderEntry(this View view, ProfilePageSectionHeaderEntry entry) {
			TextView nameView = view.FindViewById<TextView> (Resource.Id.ProfileSectionHeader);
			TextViewExtensions.SetTypeface(nameView, TypefaceType.BoldCondensed);
			nameView.SetTextColor (view.Resources.GetColor (Resource.Color.text_black));
			nameView.TextSize = 14;

			nameView.Text = entry.SectionTitle;
		}

		public static void UpdateProfilePageSectionLogoutEntry(this View view, ProfilePageSectionLogoutEntry entry) {
			//nothing to do
		}

		public static void UpdateProfilePageSectionAddEntry(this View view, ProfilePageSectionAddEntry entry) {
			//nothing to do
		}
			
		#endregion

		/// <summary>
		/// Shows a phone number's label and its formatted number in the PSTN button's two labels.
		/// </summary>
		public static void UpdatePstnButton(this View view, ClPhoneNumber phoneNumber)
		{
            TextView pstnLabelTextView = view.FindViewById<TextView>(Resource.Id.PstnLabel);
            TextView pstnNumberTextView = view.FindViewById<TextView>(Resource.Id.PstnNumber);
            
            pstnLabelTextView.Text = phoneNumber.Label;
            pstnNumberTextView.Text = phoneNumber.PhoneNumber.GetPrettyPhoneNumber();
		}

        public static void UpdateWithPresence(this View view, ClEmployee employee, bool withBorder = true)
        {
            // Unconfirmed employees get an invisible dot, which still keeps its space in the
            // layout.
            if (employee.IsConfirmed)
            {
                view.Visibility = ViewStates.Visible;
                PresenceDescriptor descriptor = employee.GetPresence();
                // Busy and Reserved use the same dot as Available; only Offline and unknown states
                // show gray.
                // The dot shows the base state, whatever Typing or Speaking flag is on top of it.
                switch (descriptor.State & ~(PresenceState.Typing | PresenceState.Speaking))
                {
                    case PresenceState.Available:
                        view.SetBackgroundResource(Resource.Drawable.presence_dot_available);
                        break;
                    case PresenceState.Busy:
                        view.SetBackgroundResource(Resource.Drawable.presence_dot_available);
                        break;
                    case PresenceState.Reserved:
                        view.SetBackgroundResource(Resource.Drawable.presence_dot_available);
                        break;
                    case PresenceState.Offline:
                    default:
                        view.SetBackgroundResource(Resource.Drawable.offline_gray);
                        break;
                }
            }
            else
            {
                view.Visibility = ViewStates.Invisible;
            }
        }

        public static void UpdateWithProfilePicture(this ImageView view, ClEmployee employee, bool rounded = false)
        {
            // The placeholder picture and tag are set first, so a stale download for another
            // employee cannot replace the picture once this bind changes the tag.
            view.Tag = IMAGE_TAG_PREFIX + employee.UniqueHash();
            if (rounded)
            {
                view.SetImageResource(Resource.Drawable.default_profile_picture_thin_border);
            }
            else
            {
                view.SetImageResource(Resource.Drawable.default_profile_picture);
            }

			// Device contacts load their thumbnail synchronously from the ContentResolver, squared
			// and optionally rounded; any exception is swallowed and the default picture stays.
			if(employee is ClDeviceContact){
				var phoneContact = (ClDeviceContact)employee;
				if(phoneContact.Thumb!=null){
					try{
						using (var stream = view.Context.ContentResolver.OpenInputStream(phoneContact.Thumb)) {
							Bitmap bitmap = BitmapFactory.DecodeStream(stream);
							bitmap = ImageUtils.GetSquareBitmap(bitmap);
							if(bitmap!=null)
							{
								if (rounded)
								{
									bitmap = ImageUtils.GetRoundedBitmap(bitmap);
								}
								view.SetImageBitmap(bitmap);
							}
						}
					}
					catch{}
				}
			}
            else if (employee.HasImage())
            {
                // The tag is captured for this bind. The callback switches to the UI thread
                // through the Activity and sets the bitmap only if the tag is unchanged and the
                // bitmap is not null; only rounded pictures are squared and rounded.
                Java.Lang.Object tag = view.Tag;
                QuavotixApplication.ImageManager.RequestImage(new System.Uri(employee.ImageUrlSmall), employee.GetHashCode(),
                delegate(Uri uri, Bitmap bitmap)
                {
                    ((Activity)view.Context).RunOnUiThread(delegate
                    {
                        if (view.Tag.Equals(tag) && bitmap!=null)
                        {
                            if (rounded)
                            {
                                bitmap = ImageUtils.GetRoundedBitmap(ImageUtils.GetSquareBitmap(bitmap));
                            }
                            view.SetImageBitmap(bitmap);
                        }
                    });
                });
            }
		}
        public static void UpdateSearchViewStyle(this SearchView searchView, bool invert = false)
        {

			//we need this FrameLayout here to enact the inverted image style (using setPadding() won't work)
			int plateId = searchView.Context.Resources.GetIdentifier ("android:id/search_plate", null, null);
			// The platform's search plate, text and icon views are found by looking up their ids
			// by name.
			var searchPlateFrame = searchView.FindViewById (plateId);

			int editTextId = searchView.Context.Resources.GetIdentifier ("android:id/search_src_text", null, null);
			var editText = searchView.FindViewById<TextView>(editTextId);

            // Inverted style uses the shadowed inverted background with white text; otherwise a
            // white background with black text.
            if(invert){
				searchPlateFrame.SetBackgroundDrawable (searchView.Context.Resources.GetDrawable (Resource.Drawable.EditTextInvertedBackgroundShadow));
				editText.SetTextColor (searchView.Context.Resources.GetColor (Resource.Color.quavotix_white));
			} else {
				searchPlateFrame.SetBackgroundDrawable (searchView.Context.Resources.GetDrawable (Resource.Drawable.EditTextWhiteBackground));
				editText.SetTextColor (searchView.Context.Resources.GetColor (Resource.Color.text_black));
			}

			// The magnifier icon is tinted light gray in both styles.
			int iconMagId = searchView.Context.Resources.GetIdentifier ("android:id/search_mag_icon", null, null);
			var iconMagImageView = (ImageView)searchView.FindViewById (iconMagId);
			iconMagImageView.SetImageDrawable (ImageUtils.GetDrawableWithColor (searchView.Context.Resources, Resource.Drawable.MagnifyingGlass, Resource.Color.light_gray_text));
		}

        /// <summary>
        /// Only enlarges: when the text is narrower than the view, the paint's size is scaled by
        /// availableWidth / width, for example text 100 px wide in a 250 px view at size 20 becomes
        /// 50. Empty text or an unlaid view of width 0 leaves the size unchanged.
        /// </summary>
        public static void AdjustFontSizeToFit(this TextView textView)
        {
            float textSize = textView.Paint.TextSize;
            TextPaint textPaint = textView.Paint;
            float width = textPaint.MeasureText(textView.Text);
            int availableWidth = textView.Width;
            
            if (width > 0 && availableWidth > width)
            {
                float scale = availableWidth / width;
                textPaint.TextSize = textSize * scale;
            }
        }
    }
}
