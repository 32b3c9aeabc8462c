/*
 * Models a directory employee that is read from server JSON and turned into display text, phone
 * lists and search matches for the user interface. Raw server fields (names, email, phone number,
 * dictionaries of phone numbers) feed derived values that also call the shared directory,
 * presence, localization and device contact services. Several results are computed lazily and
 * cached in private fields: image URLs until ImageHash changes, the device phone number once per
 * instance, and the parsed phone list once per instance. Identity checks (self, external,
 * SMS-only) compare company ids, employee ids and the phone email domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PhoneNumbers;

namespace IxveZa
{
	/// <summary>
	/// Opt-in serialization means only members marked JsonProperty are written, so the private
	/// caches and computed properties never appear in JSON.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ClEmployee : ClEntity
	{
		/// <summary>
		/// Phone number found in the device contacts; filled on first use by GetPrimaryPhoneNumber,
		/// GetSecondaryPhoneNumber or GetPhoneNumbers.
		/// </summary>
		private string devicePstnNumber = null;
		/// <summary>
		/// Set once the device lookup has run, so a null result is also cached and the contacts are
		/// not scanned again.
		/// </summary>
		private bool devicePstnNumberFetched = false;

		// Not to be serialized. Needs to be parsed from server response
		[JsonIgnore]
		private List<ClPhoneNumber> parsedPhoneNumbers = null;

		/// <summary>
		/// Built alongside parsedPhoneNumbers, holding at most one Mobile, then one Pstn, then one
		/// Local entry in that order.
		/// </summary>
		[JsonIgnore]
		private List<ClPhoneNumber> parsedPhoneNumbersPrimarySecondary = null;

		/// <summary>
		/// Lazily built image URLs; the ImageHash setter nulls all three so the next getter
		/// rebuilds them.
		/// </summary>
		private string mSmallImageUrl, mMedImageUrl, mLargeImageUrl, mHash;

		/// <summary>
		/// Compared by exact equality in IsQuavotixTeam; IsConfirmed uses a looser Contains check
		/// instead.
		/// </summary>
		public static string kQuavotixTeamEmailAddress = "team@quavotixinc.example";

		public ClEmployee ()
		{

		}

		[JsonProperty (PropertyName = "company_id")]
		public int CompanyId 
		{
			get;
			set;
		} 

		/// <summary>
		/// Ignore handling drops null names when serializing, so an absent name is omitted rather
		/// than sent as null.
		/// </summary>
		[JsonProperty (PropertyName = "first_name", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string FirstName 
		{
			get;
			set;
		} 

		[JsonProperty (PropertyName = "last_name", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string LastName 
		{
			get;
			set;
		} 

		[JsonProperty (PropertyName = "email")]
		public string EmailAddress 
		{
			get;
			set;
		} 
		[JsonProperty (PropertyName = "phone_number", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string PhoneNumber 
		{
			get;
			set;
		} 
		/// <summary>
		/// Each entry is read by key: "label" and "value" must be present or the indexer throws,
		/// while "type" is optional.
		/// </summary>
		[JsonProperty (PropertyName = "phone_number_list", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Dictionary<string, string> [] PhoneNumberList 
		{ 
			get;
			set;
		} 

		[JsonProperty (PropertyName = "address_list", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Dictionary<string, string> [] AddressList
		{ 
			get;
			set;
		} 
		[JsonProperty (PropertyName = "uv_phone_list", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Dictionary<string, string> [] UnverifiedPhoneNumberList 
		{ 
			get;
			set;
		} 

		[JsonProperty (PropertyName = "uv_first_name", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string UnverifiedFirstName 
		{
			get;
			set;
		} 

		[JsonProperty (PropertyName = "uv_last_name", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string UnverifiedLastName 
		{
			get;
			set;
		} 

		public string IsoCountryCode 
		{
			// A fixed value, the same for every employee whatever their phone numbers are.
			get { return "US"; }
		}

		/// <summary>
		/// Formated dial in info (for Dial Dialog)
		/// </summary>
		/// <value>The din pin.</value>
		[JsonIgnore]
		public DinPin DinPin
		{
			// Builds a new object on each read; DIN stays unset when the company is not in the
			// directory, while PIN is always copied from this employee.
			get {
				var dinPin = new DinPin ();
				var company = AppServices.DirectoryService.GetCompany (CompanyId);
				if (company != null) {
					dinPin.DIN = company.VoipConfPhoneNumber;
				}
				dinPin.PIN = VoipConfPin;
				return dinPin;
			}
		}

		[JsonIgnore]
		public ClPresenceStatus Presence 
		{
			// Flags are tested in priority order, so a state with both InCall and Active set
			// reports Busy; a state with none of the three flags reports Offline.
			get {
				PresenceDescriptor presence = GetPresence ();
				if (presence.State.HasFlag(PresenceState.InCall)){
					return ClPresenceStatus.Busy;
				}
				else if(presence.State.HasFlag(PresenceState.Background)){
					return ClPresenceStatus.Away;
				}
				else if(presence.State.HasFlag(PresenceState.Active)){
					return ClPresenceStatus.Available;
				}
				return ClPresenceStatus.Offline;
			}
			// The empty setter lets CopyTo assign this property without effect; the value is
			// always recomputed from the presence service.
			set { }
		}

		/// <summary>
		/// With Ignore handling, DateTime.MinValue is the default and is omitted;
		/// GetDisplayPresence treats MinValue as no last-seen time.
		/// </summary>
		[JsonProperty (PropertyName = "last_seen", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public DateTime LastSeen
		{
			get;
			set;
		}

		/// <summary>
		/// User custom status
		/// </summary>
		[JsonProperty (PropertyName = "status", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Status
		{
			get;
			set;
		} 

		[JsonProperty (PropertyName = "emails", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List <string> Emails
		{
			get;
			set;
		}

		[JsonProperty (PropertyName = "email_list", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public Dictionary<string, string> [] EmailList 
		{
			get;
			set;
		}

		[JsonProperty (PropertyName = "flags")]
		public EmployeeFlags Flags 
		{
			get;
			set;
		}

		[JsonProperty (PropertyName = "voipconf_pin")]
		public string VoipConfPin 
		{
			get;
			set;
		} 

		//This phone number asscosiated with the client
		[JsonProperty (PropertyName = "voipconf_phone_number")]
		public string VoipConfPhoneNumber
		{
			get;
			set;
		} 

		[JsonIgnore]
		public ClUserActivity UserActivity
		{
			// Reads the shared settings instance, so every employee returns the same activity
			// object.
			get { return ClSettings.Instance.UserActivity; }
		}

		[JsonProperty (PropertyName = "image_hash", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string ImageHash
		{
			get { return mHash; }
			// Changing the hash invalidates the cached URLs below, because each URL embeds the
			// hash.
			set 
			{ 
				mHash = value;

				mLargeImageUrl = null;
				mMedImageUrl = null;
				mSmallImageUrl = null;
			}
		}

		[JsonIgnore]
		public string ImageUrl
		{
			// The team account gets a fixed logo and bypasses the cache; everyone else caches the
			// result of GetUrl.
			get { 
				if (IsQuavotixTeam ()) {
					return "https://s3.amazonaws.com/c9-prod/users/quavotix-logo%402x.png";
				}

				if (mLargeImageUrl == null) {
					mLargeImageUrl = GetUrl ("large");
				}
				return mLargeImageUrl;
			}
		}

		[JsonIgnore]
		public string ImageUrlSmall
		{
			get { 
				if (IsQuavotixTeam ()) {
					return "https://s3.amazonaws.com/c9-prod/users/quavotix-logo.png";
				}
				if (mSmallImageUrl == null) {
					mSmallImageUrl = GetUrl ("small");
				}
				return mSmallImageUrl;
			}
		}

		[JsonIgnore]
		public string ImageUrlMedium
		{
			get { 
				if (IsQuavotixTeam ()) {
					return "https://s3.amazonaws.com/c9-prod/users/quavotix-logo%402x.png";
				}
				if (mMedImageUrl == null) {
					mMedImageUrl = GetUrl ("medium");
				}
				return mMedImageUrl;
			}
		}

		[JsonIgnore]
		public bool NewUser
		{
			get;
			set;
		}

		/// <summary>
		/// Maps the size names used by the image URL getters to pixel sizes; only the TEST branch
		/// of GetUrl reads these values.
		/// </summary>
		private static readonly Dictionary<string, string> imageSizes = new Dictionary<string, string> {
			{"small", "70x70"},
			{"medium", "90x90"},
			{"large", "160x160"}
		};

		/// <summary>
		/// Returns null for an empty hash, the hash itself when it is already a full URL, an
		/// external avatar URL for TEST hashes, and otherwise a static file path. Example: Id 42,
		/// hash "ab12", type "large" gives "{StaticUri}users/42_ab12.large.jpg".
		/// </summary>
		private string GetUrl(string urlType)
		{
			if(string.IsNullOrEmpty(ImageHash))
				return null;
			if(ImageHash.StartsWith("http"))
				return ImageHash;
			if(ImageHash.StartsWith("TEST"))
				return string.Format("http://robohash.org/{0}?size={1}", ImageHash, imageSizes[urlType]);
			return string.Format("{0}users/{1}_{2}.{3}.jpg", ConnectionConsts.StaticUri, Id, ImageHash, urlType);
		}

		/// <summary>
		/// User's job title
		/// </summary>
		[JsonProperty (PropertyName = "title", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Title
		{
			get;
			set;
		} 

		[JsonProperty (PropertyName = "is_confirmed")]
		public bool IsConfirmed
		{
			// The value is computed from Flags or from an email containing the team prefix. This
			// match is looser than the exact equality in IsQuavotixTeam.
			get {
				return (Flags & EmployeeFlags.Registered) != 0 || 
					(!string.IsNullOrEmpty(EmailAddress) && EmailAddress.Contains("team@quavotix"));
			}
			set { }
		} 

		[JsonProperty (PropertyName = "fav_employees", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List <int> FavoriteEmployeeIds
		{
			get;
			set;
		}

		/// <summary>
		/// Returns a new manager on each call; passing null leaves the manager to choose its
		/// directory service.
		/// </summary>
		public FavoriteEmployeesManager GetFavoritesManager(IDirectoryService dirService = null)
		{
			return new FavoriteEmployeesManager (this, dirService);
		}

		/// <summary>
		/// Gets the presence.
		/// </summary>
		/// <returns>The presence.</returns>
		/// <param name="presenceService">Presence service.</param>
		public PresenceDescriptor GetPresence(IPresenceService presenceService = null)
		{
			// Falls back to the shared presence service when none is given, so tests can pass
			// their own.
			presenceService = presenceService ?? AppServices.PresenceService;
			return presenceService.GetPresence (Id);
		}

		/// <summary>
		/// Gets the display presence.
		/// </summary>
		/// <returns>The presence description.</returns>
		public string GetDisplayPresence()
		{
			var localizer = AppServices.LocalizationService;

			String retVal = "";
			// A combined state that matches no case below falls to the default branch and yields
			// an empty string.
			var presence = GetPresence ();
			// Typing is a flag on top of the base state: it shows where set, else the base state.
			switch(presence.State.HasFlag (PresenceState.Typing) ? PresenceState.Typing : presence.State & ~PresenceState.Speaking)
			{
			case PresenceState.Offline:
			case PresenceState.Background:
				retVal = localizer.Localize("onlineStatusAway_LabelText", "away");
				// MinValue means the server sent no last-seen time, so plain "away" is kept.
				if (LastSeen != DateTime.MinValue) {
					var dateString = LastSeen.DateTimeToString (false);

					// A last-seen time that formats as "now" is shown as active rather than "last
					// seen now".
					if (dateString.ToLower ().Equals ("now")) {
						retVal = localizer.Localize ("onlineStatusActive_LabelText", "active");
					} else {
						retVal = localizer.Localize ("olineStatusLastSeen_LabelText", new[]{ 
							LastSeen.DateTimeToString (false)
						}, 
							String.Format ("last seen {0}", LastSeen.DateTimeToString (false)));
					}
				}
				break;
			case PresenceState.Active:
				retVal = localizer.Localize("onlineStatusActive_LabelText", "active");
				break;
			case PresenceState.InCall:
				retVal = localizer.Localize("onlineStatusInCall_LabelText", "in call");
				break;
			case PresenceState.Typing:
				retVal = localizer.Localize("onlineStatusTyping_LabelText", "typing");
				break;
			default:
				retVal = "";
				break;
			}	
			return retVal;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is the same as the current user/self.
		/// </summary>
		/// <value><c>true</c> if this instance is self; otherwise, <c>false</c>.</value>
		public bool IsSelf(IDirectoryService dirService = null)
		{
			// Only ids are compared, so a copy of the self employee also counts as self.
			var selfEmployee = (dirService ?? AppServices.DirectoryService).GetSelf();
			return selfEmployee.Id == this.Id;
		}

		/// <summary>
		/// Determines whether this employee is the Quavotix team or not
		/// </summary>
		/// <returns><c>true</c> if this instance is quavotix team; otherwise, <c>false</c>.</returns>
		public bool IsQuavotixTeam()
		{
			if (!string.IsNullOrEmpty(EmailAddress) && EmailAddress.Equals(kQuavotixTeamEmailAddress)) 
			{
				return true;
			}
			return false;
		}

		public bool HasVerifiedMobileNumber()
		{
			// Only the server-supplied PhoneNumber counts; device contact numbers are not
			// considered.
			return !string.IsNullOrEmpty(PhoneNumber);
		}

		/// <summary>
		/// Determines whether the associated user has completed their profiles.
		/// </summary>
		/// <returns><c>true</c> if this instance is profile complete; otherwise, <c>false</c>.</returns>
		public bool IsProfileComplete()
		{
			// All three of first name, last name and title must contain non-whitespace text.
			return (!(string.IsNullOrWhiteSpace(FirstName)
			          || string.IsNullOrWhiteSpace(LastName)
			          || string.IsNullOrWhiteSpace(Title)));
		}

		/// <summary>
		/// Copy to specified target.
		/// </summary>
		/// <param name="other">Target.</param>
		/// <param name="overlayDeviceData">Overlay device data.</param>
		public ClEmployee CopyTo(ClEmployee other, bool overlayDeviceData = false)
		{
			// Lists and arrays are assigned by reference, so the copy shares Emails,
			// FavoriteEmployeeIds, PhoneNumberList and EmailList with this instance. The ImageHash
			// setter clears the target's cached URLs.
			base.CopyTo (other);
			other.CompanyId = CompanyId;
			other.EmailAddress = EmailAddress;
			other.Emails = Emails;
			other.FavoriteEmployeeIds = FavoriteEmployeeIds;
			other.FirstName = FirstName;
			other.Flags = Flags;
			other.ImageHash = ImageHash;
			// IsConfirmed and Presence have empty setters, so these two assignments leave the
			// target unchanged; the target recomputes both from its own Flags, email and presence.
			other.IsConfirmed = IsConfirmed;
			other.LastName = LastName;
			other.PhoneNumber = PhoneNumber;
			other.Presence = Presence;
			other.Status = Status;
			other.Title = Title;
			other.VoipConfPin = VoipConfPin;
			other.PhoneNumberList = PhoneNumberList;
			other.EmailList = EmailList;

			if (overlayDeviceData) 
			{
				// Runs after all fields are copied, so device contact data is laid over the
				// finished copy.
				AppServices.DeviceContactService.OverlayContactsData(other);
			}

			return other;

		}

		/// <summary>
		/// Copy this instance
		/// </summary>
		/// <returns>The copy.</returns>
		public ClEmployee Copy()
		{
			// The device overlay is not applied, and the private caches start empty in the new
			// instance.
			return this.CopyTo(new ClEmployee(), false);
		}

		/// <summary>
		/// Whether the employee has the base level information only
		/// </summary>
		public bool HasPstnOnly()
		{
			// True when there is no real email (none, or the phone domain) and no first or last
			// name.
			return ((string.IsNullOrEmpty (this.EmailAddress) || (this.EmailAddress.IndexOf ("@phone.quavotixmail.example") > -1))
			        && string.IsNullOrEmpty (this.FirstName) && string.IsNullOrEmpty (this.LastName));
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <returns>The display name.</returns>
		/// <param name="nameFormat">Name format.</param>
		/// <param name="fullEmail">If set to <c>true</c> full email.</param>
		public string GetDisplayName(ClPersonNameFormat nameFormat, bool fullEmail = false)
		{
			// Null names become empty and are trimmed, so the format branches below never see
			// null.
			var firstName = (FirstName ?? "").Trim();
			var lastName = (LastName ?? "").Trim();
			var retVal = "";
			if (nameFormat == ClPersonNameFormat.First) 
			{
				retVal = firstName;
			} 
			else if (nameFormat == ClPersonNameFormat.FirstLast) 
			{
				retVal = firstName + " " + lastName;
			} 
			else if (nameFormat == ClPersonNameFormat.FirstLastInitial) 
			{
				// Formats that join two names require both; with only one present retVal stays
				// empty and the fallback below picks the name that exists. Example:
				// FirstLastInitial with "Ann" and no last name gives "Ann".
				if(firstName.Length > 0 && lastName.Length > 0)
				{
					retVal = firstName + " " + lastName.Substring (0, 1);
				}
			} 
			else if (nameFormat == ClPersonNameFormat.Last) 
			{
				retVal = lastName;
			} 
			else if (nameFormat == ClPersonNameFormat.LastFirst) 
			{
				if (lastName.Length > 0 && firstName.Length > 0) 
				{
					retVal = lastName + ", " + firstName;
				}
			} 
			else if (nameFormat == ClPersonNameFormat.LastFirstInitial) 
			{
				if (lastName.Length > 0 && firstName.Length > 0) 
				{
					retVal = lastName + ", " + firstName.Substring(0, 1);
				}
			} 
			else 
			{
				// Any format not listed above is rejected rather than given a default.
				throw new ArgumentException ("nameFormat");
			}

			//bad contacts are coming through as names
			retVal = retVal.Trim();
			// Case-insensitive: "Unknown" or "UNKNOWN" as a name is discarded, and the names are
			// cleared so the fallback moves on to email or phone.
			if (retVal.ToLower().Equals("unknown")) 
			{
				retVal = "";
				firstName = "";
				lastName = "";
			}

			//last chance to get a name
			if (retVal.Length == 0) 
			{
				// Fallback order is first name, last name, email (full or user part, skipping
				// phone-domain addresses), then a valid phone number.
				if (firstName.Length > 0) 
				{
					retVal = firstName;
				} 
				else if (lastName.Length > 0) 
				{
					retVal = lastName;
				}
				else if (!string.IsNullOrWhiteSpace (EmailAddress) && !EmailAddress.Contains ("phone.quavotixmail.example")) 
				{
					retVal = (fullEmail ? EmailAddress : EmailAddress.GetEmailUser());
				}
				else if (!string.IsNullOrWhiteSpace(this.PhoneNumber) && Validation.IsValidPhoneNumber(this.PhoneNumber, false))
				{
					retVal = this.PhoneNumber.GetCleanPhoneNumber().GetPrettyPhoneNumber();
				}
			}

			if (string.IsNullOrEmpty (retVal)) 
			{
				// The literal "Unknown" is returned when nothing at all is found, so the result is
				// never empty.
				retVal = "Unknown";
			}

			return retVal;
		}

		public override string GetDisplayName ()
		{
			return GetDisplayName(ClPersonNameFormat.FirstLast);
		}

		/// <summary>
		/// Gets the secondary name to display if we need one.  Typically this will be
		/// the last name in First Last
		/// </summary>
		/// <returns>The display name.</returns>
		public string GetSecondaryDisplayName()
		{
			// A real email gives "@domain"; phone-domain addresses fall through to the SMS branch.
			if (!string.IsNullOrEmpty (EmailAddress) &&
			    !string.Equals (EmailAddress.GetEmailDomain (), "phone.quavotixmail.example")) {
				return "@" + EmailAddress.GetEmailDomain ();
					
			} else if (this.IsSmsOnlyUser()) {
				// The phone is shown only when a name is present, since otherwise the primary name
				// already falls back to the phone.
				if (!string.IsNullOrEmpty (FirstName) || !string.IsNullOrEmpty (LastName)) {
					if (!string.IsNullOrEmpty (PhoneNumber)) {
						return PhoneNumber.GetCleanPhoneNumber ().GetPrettyPhoneNumber ();
					}
				}
				return "";
			} else {
				return "";
			}
		}

		public bool HasQuavotixNumber()
		{
			return !string.IsNullOrEmpty (VoipConfPhoneNumber);
		}

		/// <summary>
		/// Button abomination, incoming.  Oy.
		/// </summary>
		/// <returns>The display phone number.</returns>
		public string GetDisplayPhoneNumber(ClPhoneNumberFormat format = ClPhoneNumberFormat.FormattedNumber)
		{
			string displayText = "";
			string din = "";
			string pin = "";

			// The employee's own number is used without a PIN; the PIN is only paired with the
			// company's shared number.
			if (HasQuavotixNumber ()) {
				din = VoipConfPhoneNumber.GetCleanPhoneNumber ();
			} else {
				var company = AppServices.DirectoryService.GetCompany (CompanyId);
				if (company != null) {
					din = company.VoipConfPhoneNumber.GetCleanPhoneNumber ();
					pin = VoipConfPin;
				} else {
					// Without an own number or a known company there is nothing to show, so an
					// empty string is returned.
					return displayText;
				}
			}

			if (!string.IsNullOrEmpty (din)) {

				// Example with din "5551234567" and pin "42": DialNumber gives "5551234567;42",
				// FormattedNumber gives the pretty number plus " x42", Verbose gives "Dial In: ...
				// PIN: 42". A format not handled here returns an empty string.
				if (format == ClPhoneNumberFormat.DialNumber) {
					if (string.IsNullOrEmpty (pin)) {
						displayText = din;
					} else {
						displayText = string.Format("{0};{1}", din, pin);
					}
				} else if (format == ClPhoneNumberFormat.FormattedNumber) {
					if (string.IsNullOrEmpty (pin)) {
						displayText = din.GetPrettyPhoneNumber ();
					} else {
						displayText = string.Format("{0} x{1}", din.GetPrettyPhoneNumber (), pin);
					}
				} else if (format == ClPhoneNumberFormat.FormattedNumberNoPIN) {
					displayText = din.GetPrettyPhoneNumber ();
				} else if (format == ClPhoneNumberFormat.Verbose) {
					if (string.IsNullOrEmpty (pin)) {
						displayText = string.Format ("Dial In: {0}", din.GetPrettyPhoneNumber ());
					} else {
						displayText = string.Format ("Dial In: {0} PIN: {1}", din.GetPrettyPhoneNumber (), pin);
					}
				} else if (format == ClPhoneNumberFormat.PINOnNewLine) {
					if (string.IsNullOrEmpty (pin)) {
						displayText = din.GetPrettyPhoneNumber ();
					} else {
						displayText = string.Format ("{0}\next. {1}", din.GetPrettyPhoneNumber (), pin);
					}
				}
			}
			return displayText;
		}

		public string GetDialPhoneNumber()
		{
			string dialInfo = "";

			// Mirrors GetDisplayPhoneNumber: own number alone, or the company number with this
			// employee's PIN joined by ";"; empty when the company is unknown.
			if (HasQuavotixNumber ()) {
				dialInfo = VoipConfPhoneNumber.GetCleanPhoneNumber ();
			} else {
				var company = AppServices.DirectoryService.GetCompany (CompanyId);
				if (company != null) {
	                // The joined "number;pin" string is cleaned as a whole rather than cleaning
	                // the number first.
	                dialInfo = string.Format("{0};{1}", company.VoipConfPhoneNumber, VoipConfPin).GetCleanPhoneNumber ();
				}
			}
			return dialInfo;
		}

		public string GetPrimaryContactInfo()
		{
			string contactInfo = "";

			if (!string.IsNullOrEmpty(EmailAddress)) {
				contactInfo = EmailAddress;
			}

			return contactInfo;
		}

		/// <summary>
		/// Gets the initial.
		/// </summary>
		/// <returns>The initials.</returns>
		public string GetInitials()
		{
			// Employees without a real email or any name show "#" instead of letters.
			if (HasPstnOnly()) {
				return "#";
			}

			var firstInitial = GetInitial (FirstName);
			var lastInitial = GetInitial (LastName);

			if (firstInitial.Length > 0 || lastInitial.Length > 0) {
				var retVal = firstInitial + lastInitial;
				return retVal.ToUpper();
			}
			
			// With no name initials, the first two characters of the email user part are used.
			return GetInitial(EmailAddress.GetEmailUser(), 2);
		}

		/// <summary>
		/// Returns the first length characters of the trimmed name, or one fewer when the name is
		/// that much shorter. Example: length 2 with "a" gives "a"; length 1 with "" gives "".
		/// </summary>
		private static string GetInitial (string name, int length = 1)
		{
			var retVal = "";
			if (name != null) {
				name = name.Trim ();
				if (name.Length >= length) {
					retVal = name.Substring (0, length);
				} else if (name.Length >= (length - 1) && (length - 1) > 0) {
					retVal = name.Substring (0, (length - 1));
				}
			}
			return retVal;
		}
			
		/// <summary>
		/// Gets the display status.
		/// </summary>
		/// <returns>The display status.</returns>
		public string GetDisplayStatus()
		{
			// A custom status always wins, then the team account's fixed text, then the presence
			// mapping.
			if (!string.IsNullOrEmpty (Status))
				return Status;

			if (IsQuavotixTeam ())
				return "How can we help you?";

			var displayStatus = "";
			switch (Presence) {
			case ClPresenceStatus.Available:
				displayStatus = "Available";
				break;

			case ClPresenceStatus.Away:
				displayStatus = "Away";
				break;

			case ClPresenceStatus.Busy:
				displayStatus = "Busy";
				break;

			default:
				displayStatus = "Offline";
				break;
			}
			return displayStatus;
		}

		public string GetDisplayTitle()
		{
			var retValue = "";
			if (!String.IsNullOrEmpty (Title)) {
				retValue = Title;
			}

			bool isExternal = this.IsExternal ();
			//suppliment the missing title with the company name
			if ((string.IsNullOrWhiteSpace(FirstName) && string.IsNullOrWhiteSpace(LastName)) || isExternal) {
				var company = AppServices.DirectoryService.GetCompany (CompanyId);
				if (company == null) {
					if (!string.IsNullOrEmpty (EmailAddress)) {
						retValue = "@" + EmailAddress.GetEmailDomain ();
					}
				}
				else if (!string.IsNullOrEmpty (company.Name)) {
					retValue = "@" + company.Name;
				} else {
					retValue = "";
				}
			}

			return retValue;
		}

		public string GetDisplayTitleCompany()
		{
			var retValue = "";

			var company = AppServices.DirectoryService.GetCompany (CompanyId);
			// A company named "sms" is not shown.
			if (company != null && company.Name != "sms") {
				retValue = company.Name;
			}

			//var display titel is the job title plus the company name
			if (!string.IsNullOrWhiteSpace (Title)) {
				if (!string.IsNullOrEmpty (retValue)) {
					// Example: title "Engineer" and company "Acme" gives "Engineer, Acme"; without
					// a company the title alone is returned.
					retValue = String.Format ("{0}, {1}", Title, retValue);
				} else {
					retValue = String.Format ("{0}", Title);
				}
			}

			return retValue;
		}

		public string GetCompanyDisplayName()
		{
			var company = AppServices.DirectoryService.GetCompany (CompanyId);
			if(company != null)
			{
				var retVal = company.Name;					
				// Cuts the name at the first dot, so "acme.com" becomes "acme".
				if (retVal.IndexOf (".") != -1) {
					retVal = retVal.Substring (0, retVal.IndexOf ("."));
				}

				return retVal;
			}

			return "";
		}

		public string GetPstnPhoneNumber()
		{
			try
			{
				IEnumerable<ClDeviceContact> contacts = AppServices.DeviceContactService.GetDeviceContacts();
				// The first device contact matching either email case-insensitively or the cleaned
				// phone number is used.
				ClDeviceContact deviceContact = contacts.Where(e => (!string.IsNullOrEmpty(e.EmailAddress) && !string.IsNullOrEmpty(this.EmailAddress) && //
				                                               string.Equals(e.EmailAddress.ToLower(), this.EmailAddress.ToLower())) || //
						                                       (!string.IsNullOrEmpty(e.PhoneNumber) && !string.IsNullOrEmpty(this.PhoneNumber) && //
				                                               string.Equals(e.PhoneNumber.GetCleanPhoneNumber(), this.PhoneNumber.GetCleanPhoneNumber()))).FirstOrDefault();
				// A matching contact with no phone number gives null, the same as no match.
				if (deviceContact != null && !string.IsNullOrWhiteSpace(deviceContact.PhoneNumber)) {
					return deviceContact.PhoneNumber.GetCleanPhoneNumber ();
				}
			}
			catch (Exception ) 
			{
				//if we can't access contacts for some reason, its ok
			}

			// Null also covers any exception raised while reading device contacts.
			return null;
		}

		public string GetPrimaryPhoneNumber()
		{
			// The server number takes precedence; the device number is only a fallback.
			if (!string.IsNullOrEmpty (PhoneNumber)) {
				return PhoneNumber;
			}

			if (!devicePstnNumberFetched)
			{
				// we need to fetch the device number
				devicePstnNumber = GetPstnPhoneNumber ();
				devicePstnNumberFetched = true;
			}

			return devicePstnNumber;
		}

		public string GetSecondaryPhoneNumber()
		{
			if (!devicePstnNumberFetched)
			{
				// we need to fetch the device number
				devicePstnNumber = GetPstnPhoneNumber ();
				devicePstnNumberFetched = true;
			}

			// The device number is returned only as an addition to a different server number,
			// never on its own.
			if (!string.IsNullOrEmpty(PhoneNumber) && !string.IsNullOrEmpty(devicePstnNumber) && !PhoneNumber.Equals(devicePstnNumber)) {
				return devicePstnNumber;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Gets the bridge phone number.
		/// </summary>
		/// <returns>The bridge phone number.</returns>
		public ClPhoneNumber GetBridgePhoneNumber()
		{
			// Builds or reuses the cached phone list and returns its first ConfBridge entry, or
			// null.
			var allPhoneNumbers = GetPhoneNumbers ();
			return allPhoneNumbers.Where (p => p.Type == ClPhoneNumberType.ConfBridge).FirstOrDefault ();
		}

		/// <summary>
		/// Gets the phone numbers.
		/// </summary>
		/// <returns>The phone numbers.</returns>
		public List <ClPhoneNumber> GetPhoneNumbers()
		{
			// Once built, the list is returned as is; nothing in this class clears it, so later
			// changes to PhoneNumberList or CompanyId do not show here.
			if (parsedPhoneNumbers != null)
			{
				return parsedPhoneNumbers;
			}

			parsedPhoneNumbers = new List <ClPhoneNumber> ();

			//quavotix's "private phone system" number
			string bridgeNumber = "";
			 
			var company = AppServices.DirectoryService.GetCompany (CompanyId);
			// Only confirmed employees of a known company get a bridge entry, in the form
			// "cleanedCompanyNumber;pin".
			if (company != null && (IsConfirmed)) 
			{
				bridgeNumber = String.Format("{0};{1}", company.VoipConfPhoneNumber.GetCleanPhoneNumber(), this.VoipConfPin);
				parsedPhoneNumbers.Add (new ClPhoneNumber 
					{
						PhoneNumber = bridgeNumber,
						Type = ClPhoneNumberType.ConfBridge,
						Label = "Conference Bridge"
					}
				);
			}

			if (PhoneNumberList != null) 
			{
				for(var i = 0; i < this.PhoneNumberList.Length; i++)
				{
					var pn = this.PhoneNumberList [i];

					var label = pn ["label"];
					var value = pn ["value"].GetCleanPhoneNumber();

					string stype;
					// "type" is optional; when missing, null is passed to GetTypeFromString.
					pn.TryGetValue("type", out stype);
					ClPhoneNumberType type = ClPhoneNumber.GetTypeFromString (stype);
		
					parsedPhoneNumbers.Add (new ClPhoneNumber 
						{
							PhoneNumber = value,
							Type = type,
							Label = label
						}
					);				
				}
			}

			if (!devicePstnNumberFetched)
			{
				// we need to fetch the device number
				devicePstnNumber = GetPstnPhoneNumber();
				devicePstnNumberFetched = true;
			}

			if(devicePstnNumber != null)
			{
				// device PSTN number could equal primary number so only add if it isn't already in there
				var dupPhone = parsedPhoneNumbers.Where (phone => phone.PhoneNumber.Equals (devicePstnNumber)).FirstOrDefault ();
				if (dupPhone == null) 
				{
					parsedPhoneNumbers.Add (new ClPhoneNumber 
						{
							PhoneNumber = devicePstnNumber,
							Type = ClPhoneNumberType.Local,
							Label = "Phone Contact"
						}
					);
				}
			}

			// Priority order: the first Mobile entry, then the first Pstn entry, then the first
			// Local entry, each added only if present.
			parsedPhoneNumbersPrimarySecondary = new List<ClPhoneNumber> ();

			//Primary
			var primary = parsedPhoneNumbers.Where (p => p.Type == ClPhoneNumberType.Mobile).FirstOrDefault ();
			if (primary != null) {
				parsedPhoneNumbersPrimarySecondary.Add (primary);
			}

			//Secondary
			var secondary = parsedPhoneNumbers.Where (p => p.Type == ClPhoneNumberType.Pstn).FirstOrDefault ();
			if (secondary != null) {
				parsedPhoneNumbersPrimarySecondary.Add (secondary);
			}

			//Fallback
			var tertiary = parsedPhoneNumbers.Where (p => p.Type == ClPhoneNumberType.Local).FirstOrDefault ();
			if (tertiary != null) {
				parsedPhoneNumbersPrimarySecondary.Add (tertiary);
			}

			return parsedPhoneNumbers;
		}

		/// <summary>
		/// Whether or not this employee has an image
		/// </summary>
		public bool HasImage()
		{
			// Goes through ImageUrl, so the team account always counts as having an image and the
			// large URL gets cached.
			return !string.IsNullOrWhiteSpace(ImageUrl);
		}

		public bool IsExternal()
		{
			var selfEmployee = AppServices.DirectoryService.GetSelf ();
			// Compared by company id only; the self employee is fetched on each call.
			return !(this.CompanyId == selfEmployee.CompanyId); 
		}

		public string GetSmsOnlyEmail()
		{
			string strRetVal = "";
			if(!string.IsNullOrEmpty(PhoneNumber))
			{ 
				// Example: phone "(555) 123-4567" gives the cleaned digits followed by the phone
				// domain; no phone gives an empty string.
				strRetVal = PhoneNumber.GetCleanPhoneNumber() + "@phone.quavotixmail.example";
			}
			return strRetVal;
		}

		public bool IsSmsOnlyUser()
		{
			// An employee with no email or only a phone-domain email is SMS-only.
			return (string.IsNullOrEmpty (EmailAddress) //
				|| string.Equals (EmailAddress.GetEmailDomain (), "phone.quavotixmail.example"));
		}

		public bool CanLocalUserChatWithEmployee()
		{
			var self = AppServices.DirectoryService.GetSelf ();
			// && binds tighter than ||, so chat is allowed for non-SMS employees, or for SMS-only
			// ones when the local user has a VoIP number.
			return !IsSmsOnlyUser () || //
				self != null && self.VoipConfPhoneNumber != null;
		}

		public override string ToString ()
		{
			return string.Format ("[Id={0}, FirstName={1}, LastName={2}, EmailAddress={3}, PhoneNumber={4}]", Id, FirstName, LastName, EmailAddress, PhoneNumber);
		}

		public bool IsMatch(string searchTerm)
		{
			// An empty term matches everyone, so an empty search shows the whole list.
			if (string.IsNullOrEmpty (searchTerm)) {
				return true;
			}

			// Names and email are matched by case-insensitive prefix, so "jo" matches "Jones" and
			// "john@...".
			if ((!string.IsNullOrWhiteSpace (this.LastName) && this.LastName.StartsWith (searchTerm, StringComparison.OrdinalIgnoreCase)) || //
				(!string.IsNullOrWhiteSpace (this.FirstName) && this.FirstName.StartsWith (searchTerm, StringComparison.OrdinalIgnoreCase)) || //
				(!string.IsNullOrWhiteSpace (this.EmailAddress) && this.EmailAddress.StartsWith (searchTerm, StringComparison.OrdinalIgnoreCase))) {
				return true;
			}

			// match phone numbers
			if (Validation.IsValidPhoneNumber (searchTerm, false)) {
				PhoneNumberUtil phoneNumberUtil = PhoneNumberUtil.GetInstance ();

				if (phoneNumberUtil.IsMatchForSearchTerm (searchTerm, PhoneNumber)) {
					return true;
				}
				if (phoneNumberUtil.IsMatchForSearchTerm (searchTerm, VoipConfPhoneNumber)) {
					return true;
				}
				if (PhoneNumberList != null) {
					for(var i = 0; i < this.PhoneNumberList.Length; i++)
					{
						var pn = this.PhoneNumberList [i];

						var number = pn ["value"].GetCleanPhoneNumber();
						if (phoneNumberUtil.IsMatchForSearchTerm (searchTerm, number)) {
							return true;
						}						
					}
				}
			}

			return false;
		}

		public bool CompareEmployee(ClEmployee employeeToCompare)
		{
			// Id 0 is excluded because unsaved employees share it.
			if ((Id == employeeToCompare.Id) && (Id != 0)) {
				return true;
			}

			// When this employee has an email, the result rests on a case-sensitive email
			// comparison alone, and the phone is not consulted.
			if (!string.IsNullOrWhiteSpace (this.EmailAddress)) {
				return this.EmailAddress.Equals (employeeToCompare.EmailAddress);

			} else if (!string.IsNullOrWhiteSpace (this.PhoneNumber)) {
				return this.PhoneNumber.Equals (employeeToCompare.PhoneNumber);
			}
			return false;
		}

		/// <summary>
		/// Gets a unique hash.
		/// </summary>
		/// <returns>The hash.</returns>
		public String UniqueHash()
		{
			// Saved employees use their id; unsaved ones fall back to email, then phone, then the
			// object hash code, which differs between copies of the same employee.
			if (!this.IsNew ()) {
				return Id.ToString ();
			} else if (!string.IsNullOrEmpty (EmailAddress)) {
				return EmailAddress;
			} else if (!string.IsNullOrEmpty (PhoneNumber)) {
				return PhoneNumber;
			}
			return GetHashCode().ToString();
		}

		public string GetInviteDeliverName()
		{
			var val = EmailAddress;
			// Unconfirmed employees with a phone get the pretty phone number; everyone else gets
			// the email, which may be null.
			if (!IsConfirmed) {
				if (!string.IsNullOrWhiteSpace (this.PhoneNumber)) {
					val = this.PhoneNumber.GetPrettyPhoneNumber ();
				}
			}  
			return val;
		}

		//--- Convenience method, used both by desktop and mobile apps
		/// <summary>
		/// Some minimal complements to the chat subtitle 
		/// </summary>
		/// <returns>The for chat subtitle.</returns>
		public string SecondaryInformationForChatSubtitle()
		{
			string val = "";

			// SMS-only gives the phone, external gives the email, internal unconfirmed gives the
			// "@domain" secondary name, and internal confirmed gives the localized presence text.
			var isSMS = this.IsSmsOnlyUser ();
			if (isSMS) {
				val = this.GetPrimaryPhoneNumber ().GetPrettyPhoneNumber ();
			} 
			else {
				var isExternal = this.IsExternal ();
				if (isExternal) {
					val = this.EmailAddress;

				} else {
					var confirmed = IsConfirmed;
					if (!confirmed) {
						val = this.GetSecondaryDisplayName ();
					} else {
						val = this.GetDisplayPresence ();
					}
				}
			}
			return val;
		}

		//-- Conveniece class methods
		#region Convenience Class Methods 

		/// <summary>
		/// Creates a default email for a phone-only contact.
		/// </summary>
		/// <returns>The default email.</returns>
		/// <param name="phoneNumber">Phone number.</param>
		public static string CreateDefaultEmailForPhoneNumber(string phoneNumber)
		{
			// The number is pretty-printed and then cleaned before the phone domain is appended,
			// giving "<digits>@phone.quavotixmail.example".
			return phoneNumber.GetPrettyPhoneNumber().GetCleanPhoneNumber() + "@phone.quavotixmail.example";
		}
	
		#endregion 
	}
}
