/*
 * Builds a contact picker: it loads directory employees, optional groups and device contacts into
 * titled sections, and keeps the picked entries in a separate "Selected" section. LoadEntries
 * builds the sections in a fixed order. The company and external sections fill a shared e-mail
 * dictionary, which the device section then reads to drop contacts already in the directory.
 * Selection changes go through AddSelected and RemoveSelected, which enforce each entry's
 * single-selection rule and raise SelectStateChanged. StartSearch cancels any earlier search
 * through a shared CancellationTokenSource. FilterBy either shows one "Matches" section or
 * restores the sections saved by GetSortedSections. IsSelected, CanAddSelected and AddSelected
 * assume SelectedSection exists, which LoadEntries or SyncSelected creates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using IxveZa;

namespace Quavotix.ViewModels
{

	public class GroupPickerViewModel : DirectoryViewModel, ISearchableModel
	{
		protected IDeviceContactService DeviceContactService;
		protected IInboxService InboxService;
		public List<EmployeeDirectoryEntry> SearchResults = new List<EmployeeDirectoryEntry>();
		/// <summary>
		/// Starting with an empty delegate lets NotifySelectStateChanged invoke the field directly,
		/// even when no one has subscribed.
		/// </summary>
		private EventHandler<SelectedChangedEventArgs> mSelectStateChanged = delegate {};
		public event EventHandler<SelectedChangedEventArgs> SelectStateChanged
		{
			add {
				// Subscribers are not stored directly: each is wrapped by WeakEventHandler.Create,
				// which is given a callback that takes the wrapper back out of
				// mSelectStateChanged.
				mSelectStateChanged += WeakEventHandler<SelectedChangedEventArgs>.Create (value, (h) => mSelectStateChanged -= h);
			}
			remove {
				// Because only wrappers were added, removal first looks up the wrapper that
				// matches the given handler in the current invocation list.
				mSelectStateChanged -= WeakEventHandler<SelectedChangedEventArgs>.EventFindWeakHandler (mSelectStateChanged, value);
			}
		}

		private string mTitle;
		private string mActionText;
		private string mDismissText;
		/// <summary>
		/// These defaults are all overwritten by the constructor's arguments.
		/// </summary>
		private bool mIncludeDevice = true;
		private bool mIncludeAllCompany = true;
		private bool mIncludeManual = false;
		private bool mIncludeExternal = true;
		private bool mIsSelectable = true;
		private bool mIncludeSuggestions = false;

		public string Title 
		{
			get { return string.IsNullOrEmpty (mTitle) ? "Select Contacts" : mTitle; }
			set { mTitle = value; }
		}
		public string ActionText 
		{
			get { return string.IsNullOrEmpty (mActionText) ? "Done" : mActionText; }
			set { mActionText = value; }
		}
		public string DismissText
		{
			get { return string.IsNullOrEmpty (mDismissText) ? "Cancel" : mDismissText; }
			set { mDismissText = value; }
		}

		public string EmailDomain{ get; set; }

		/// <summary>
		/// AddManual and RemoveManual dereference this field, so it must be assigned before either
		/// is called.
		/// </summary>
		public DirectorySection ManualSection;
		public Dictionary<GroupPickerSectionType, DirectorySection> AllSections;
		public DirectorySection SelectedSection { get; private set; }

		private CancellationTokenSource mCancellation;
		/// <summary>
		/// GetSortedSections stores the sorted section list here, and FilterBy puts it back when
		/// the filter text is cleared.
		/// </summary>
		private IList<DirectorySection> OriginalSections;

		public GroupPickerViewModel (IDirectoryService directoryService, IDeviceContactService deviceContactService, IInboxService inboxService, bool includeSuggestions = true, bool indexing = false, 
			bool includeManual = false, bool includeDevice = true, bool isSelectable = true, bool splitNonUsers = false, bool includeAllCompany = true, bool includeGroups = false, bool includeExternal = true) : base(directoryService, null, true, includeGroups, false, false)
		{ 
			this.DeviceContactService = deviceContactService;
			this.InboxService = inboxService;

			mIncludeSuggestions = includeSuggestions;
			mIncludeDevice = includeDevice;
			mIncludeManual = includeManual;
			mIncludeAllCompany = includeAllCompany;
			mIncludeExternal = includeExternal;
			mIsSelectable = isSelectable;

			AutoRePopulateOnChange = false;
			mIncludeZeroState = false;
			AllSections = new Dictionary<GroupPickerSectionType, DirectorySection> ();
		}

		public bool IncludeManual { get { return mIncludeManual; } }

		public async Task FilterBy(string text)
		{
			if (string.IsNullOrWhiteSpace (text)) {

				// Blank or whitespace text does not search; it restores the saved sections on a
				// background task.
				await ClTask.Run (() => {
					Sections = OriginalSections;
				}).ContinueWith ((t) => {
				}, AppServices.MainThreadScheduler);
				
				return;
			}

			// A faulted or cancelled (overtaken) search leaves the current Sections unchanged; only
			// a successful search replaces them with a single "Matches" section.
			await StartSearch (text, true).ContinueWith ((t) => {
				if(t.IsFaulted || t.IsCanceled) {
					return;
				}
				// StartSearch is asked for suggestions here, so when no directory entry matches,
				// the section holds generated invite entries instead.
				var section = new SearchResultSection ("Matches", t.Result);
				section.ShowHeader = true;
				Sections = new List<DirectorySection> ();
				Sections.Add (section);

			});
		}

		/// <summary>
		/// Every selected entry is cast to EmployeeDirectoryEntry. If no Selected section exists
		/// yet, the result is an empty list.
		/// </summary>
		public List<IxveZa.ClEmployee> GetManual() 
		{
			if (SelectedSection != null) {
				return SelectedSection.Entries.Select ((e) => 
					((EmployeeDirectoryEntry)e).Employee).ToList();
			}

			return new List<IxveZa.ClEmployee> ();
		}

		public List<IxveZa.ClEntity> GetSelected()
		{
			var selected = new List<IxveZa.ClEntity> ();
			if (SelectedSection != null) {
				selected = SelectedSection.Entries.Select ((e) => (IxveZa.ClEntity)e.Object).ToList();
			}
			return selected;
		}

		/// <summary>
		/// Selected employees come first, then the members of each selected group, found through
		/// GroupManager. Duplicates are kept: an employee who is picked directly and is also in a
		/// picked group appears twice.
		/// </summary>
		public List<ClEmployee> SelectedToEmployees()
		{
			var selected = new List<ClEmployee> ();
			if (SelectedSection != null) {
				selected.AddRange(GetSelected<ClEmployee>());
				var groups = GetSelected<ClGroup>();
				if (groups != null && groups.Count > 0) {
					foreach (var group in groups) {
						var gm = new GroupManager (group, null);
						selected.AddRange (gm.Members);				
					}
				}
			}
			return selected;
		}

		/// <summary>
		/// Filters the selected objects by their runtime type. The cast goes through object because
		/// T has no constraint.
		/// </summary>
		public List<T> GetSelected<T>()
		{
			var selected = new List<T> ();
			if (SelectedSection != null) {
				foreach(var e in SelectedSection.Entries.Select ((e) => (IxveZa.ClEntity)e.Object)) {
					if(e is T) {
						selected.Add((T)(object)e);
					}
				}
			}
			return selected;
		}

		/// <summary>
		/// New employees get a fresh entry. Existing ones are matched by Id against Entries, and
		/// only Employee or Invite entries are selected. Any exception silently ends the loop, so
		/// employees handled before it stay selected.
		/// </summary>
		public void SelectMultipleContacts(IList<ClEmployee> employees, bool editable = true)
		{
			if (employees != null && employees.Count > 0) {
				try {
				var entryEmps = Entries.Where((e) => e is EmployeeDirectoryEntry).Select((e)=>e as EmployeeDirectoryEntry).ToList();
				foreach (var employee in employees) {

					if (employee.IsNew ()) {
						var dirEntry = new EmployeeDirectoryEntry (employee);
						AddSelected (dirEntry);
						// Editable is set after AddSelected, so AddSelected checks the entry's
						// earlier flag. With editable false, the entry is added and then locked,
						// and RemoveSelected will later return -1 for it.
						dirEntry.Editable = editable;
					} else {
						var entryMatch = entryEmps.Where ((e) => e.Employee.Id == employee.Id).FirstOrDefault ();
						if (entryMatch != null && (entryMatch.EntryType == DirectoryEntryType.Employee || entryMatch.EntryType == DirectoryEntryType.Invite)) {
							AddSelected (entryMatch);
							entryMatch.Editable = editable;
						}
					}
				}
				}catch(Exception){
				}
			}
		}

		public int AddManual(EmployeeDirectoryEntry entry)
		{
			// Inserting at index 1 needs at least one entry already in ManualSection; on an empty
			// list Insert throws. The return value is the manual section's new count.
			ManualSection.Entries.Insert (1, entry);
			AddSelected (entry);
			return ManualSection.Entries.Count;
		}

		public int RemoveManual(EmployeeDirectoryEntry entry)
		{
			ManualSection.Entries.Remove (entry);
			RemoveSelected (entry);
			return ManualSection.Entries.Count;
		}

		/// <summary>
		/// Returns false when there is no selection section, or when any selected entry allows only
		/// single selection. An empty selection returns true.
		/// </summary>
		public bool CanAddMoreEntries()
		{
			var retVal = true;

			if (SelectedSection == null) {
				return false;
			}

			foreach (PickerDirectoryEntry entry in SelectedSection.Entries) {
				if (!entry.AllowsMultipleSelection) {
					retVal = false;
					break;
				}
			}

			return retVal;
		}

		/// <summary>
		/// Rules are checked in order: an entry that is null or not editable is refused, and one
		/// already selected is accepted. A single-select entry needs an empty selection. Otherwise
		/// any single-select entry already chosen blocks the add. For example, with multi-select A
		/// selected, single-select B is refused; with single-select S selected, multi-select M is
		/// refused too.
		/// </summary>
		public bool CanAddSelected(PickerDirectoryEntry entry)
		{
			if (entry == null || !entry.Editable) {
				return false;
			}

			if (IsSelected (entry)) {
				return true;
			}

			if (!entry.AllowsMultipleSelection && SelectedSection.Entries.Count > 0) {
				return false;
			}

			var retVal = true;
			foreach (PickerDirectoryEntry item in SelectedSection.Entries) {
				if (!item.AllowsMultipleSelection) {
					retVal = false;
					break;
				}
			}

			return retVal;
		}

		public int AddSelected(PickerDirectoryEntry entry)
		{
			// Returns -1 when the entry is refused, without raising the event.
			if (!entry.Editable || !CanAddSelected (entry)) {
				return -1;
			}

			// An entry that is already selected, judged by Compare, is not added again and raises
			// no event.
			if (!IsSelected (entry)) {
				if (!entry.AllowsMultipleSelection) {
					RemoveAllSelected ();
				}
					
				SelectedSection.Entries.Add (entry);
				entry.Selected = true;
				NotifySelectStateChanged (true);
			}

			// The result is the last index. That is the entry's own index only when it was just
			// appended.
			return SelectedSection.Entries.Count - 1;
		}

		/// <summary>
		/// Only editable entries are counted and have Selected cleared. The section is still
		/// cleared completely, so non-editable entries leave the selection with their Selected flag
		/// still true.
		/// </summary>
		public int RemoveAllSelected()
		{
			var numRemoved = 0;
			if (SelectedSection != null && SelectedSection.Entries != null) {
				SelectedSection.Entries.ForEach (entry => { 
					if(((PickerDirectoryEntry)entry).Editable) {
						((PickerDirectoryEntry)entry).Selected = false;   
						numRemoved++; 
					}
				});
				SelectedSection.Entries.Clear ();
			}

			return numRemoved;
		}

		/// <summary>
		/// Non-editable entries cannot be removed (-1). Matching uses Compare rather than reference
		/// equality, so a different instance for the same item still removes the stored one. Both
		/// objects have Selected cleared.
		/// </summary>
		public int RemoveSelected(PickerDirectoryEntry entry)
		{
			if (!entry.Editable) {
				return -1;
			}

			var index = -1;
			PickerDirectoryEntry itemToRemove = null;
			for (var x = 0; x < SelectedSection.Entries.Count; x++) {
				var item = SelectedSection.Entries [x] as PickerDirectoryEntry;
				if (item.Compare (entry)) {
					index = x;
					itemToRemove = item;
					item.Selected = false;
					entry.Selected = false;
					break;
				}
			}

			if (itemToRemove != null) {
				SelectedSection.Entries.Remove (itemToRemove);
			}

			// The event fires even when nothing matched; in that case the method returns -1.
			NotifySelectStateChanged (false);
			return index;
		}

		public bool IsSelectable()
		{
			return mIsSelectable;
		}

		/// <summary>
		/// Selection is decided by Compare against each entry in SelectedSection, which must not be
		/// null.
		/// </summary>
		public bool IsSelected(DirectoryEntry entry)
		{
			if (entry == null) {
				return false;
			}

			foreach (var other in SelectedSection.Entries) {
				if (other.Compare (entry)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Iterates a snapshot of Entries so that removing from the live collection does not
		/// disturb the loop. Matching entries are also removed from every section recorded in
		/// AllSections. Any exception silently stops the work.
		/// </summary>
		public void ExcludeEmployees(IList<ClEmployee> emps)
		{
			try {
			var entries = Entries.ToList ();
			for (var x = 0; x < emps.Count; x++) {
				var emp = emps [x];
				for (var y = 0; y < entries.Count; y++) {
					var entry = entries [y];
					if (!(entry is EmployeeDirectoryEntry)) {
						continue;
					}
					if (emp.Id == ((EmployeeDirectoryEntry)entry).Employee.Id) {
						Entries.Remove (entry);
						foreach (var section in AllSections) {
							var sec = section.Value;
							if (sec.Entries.Contains (entry)) {
								sec.Entries.Remove (entry);
							}	
						}
					}
				}
			}
			}catch(Exception){}
		}

		/// <summary>
		/// A row past the end of the section returns null. The section index itself is not
		/// range-checked.
		/// </summary>
		public DirectoryEntry GetEntry(int section, int row)
		{
			if (row >= Sections [section].Entries.Count) {
				return null;
			}
			return Sections[section].Entries[row];
		}

		private void NotifySelectStateChanged(bool added)
		{
			mSelectStateChanged (this, new SelectedChangedEventArgs (added));
		}

		/// <summary>
		/// Recording the section in AllSections lets ExcludeEmployees remove entries from it as
		/// well.
		/// </summary>
		private DirectorySection CreateSuggestedSection(IList<DirectoryEntry> entries)
		{
			var suggestedSection = new SuggestedSection(entries, true, true, AppServices.LocalizationService.Localize ("inviteSuggestions_HeaderText", "Suggestions"));
			AllSections[GroupPickerSectionType.Suggested] = suggestedSection;
			return suggestedSection;
		}

		/// <summary>
		/// Keeps groups without a calendar event that are either global and contain the current
		/// user, or named ad-hoc groups owned by the current user. They are sorted with
		/// DirectoryEntryComparer.
		/// </summary>
		private DirectorySection CreateGroupSection()
		{
			var self = AppServices.DirectoryService.GetSelf ();
			var groupSection = new DirectorySection (AppServices.LocalizationService.Localize ("tabBarGroups_Name", "Groups"), DirectorySortKey.kDirectorySortKeyGroups, null, "");
			var groups = directoryService.GetAllGroups().Where (g => {
					if(g.CalendarEvent != null) {
					    return false;
					}
					if (g.IsGlobal && new GroupManager (g, null).Members.Contains (self)) {
						return true;
					}
					if ((g.GroupType == ClGroupType.AdHoc && !string.IsNullOrEmpty(g.Name)) && 
					    (g.EmployeeId == AppServices.DirectoryService.GetSelf().Id)) {
						return true;
					}
					return false;
				}).ToList ();

			groupSection.Entries.AddRange (
				groups.Select(g => (DirectoryEntry)new GroupDirectoryEntry(g)).OrderBy(e => e, DirectoryEntryComparer.Instance).ToList());
			AllSections [GroupPickerSectionType.Groups] = groupSection;
			return groupSection;
		}

		/// <summary>
		/// Builds the section for employees of the user's own company. As a side effect, it records
		/// every non-team e-mail address in employeeEmails, even for employees outside the company.
		/// </summary>
		private DirectorySection CreateCompanySection(List<DirectoryEntry> employeeEntries, Dictionary<string,bool> employeeEmails)
		{
			var company = AppServices.DirectoryService.GetCompany ();
			var companyName = company.Name;
			var comSec = new DirectorySection (AppServices.LocalizationService.Localize ("inviteCompanyContacts_SectionHeaderText",
				new string[]{ companyName }, companyName + " Contacts"), DirectorySortKey.kDirectorySortKeyCompany, null, "");

			// The e-mail dictionary is filled for every non-team employee before the company test.
			// So addresses are collected even when only one of the company and external sections
			// is built.
			comSec.Entries.AddRange (employeeEntries.Where((e) => {
				var employee = ((EmployeeDirectoryEntry)e).Employee;

				if (employee != null) {
					if (employee.IsQuavotixTeam ()) {
						return false;
					}
					if (!string.IsNullOrEmpty (employee.EmailAddress)) {
						employeeEmails [employee.EmailAddress] = true;
					}
					return ((EmployeeDirectoryEntry)e).Employee.CompanyId == company.Id;
				} else {
					return false;
				}
			}).OrderBy((e) => {
				// This display-name order is temporary, because LoadEntries re-sorts each section
				// with DirectoryEntryComparer.
				return((EmployeeDirectoryEntry)e).Employee.GetDisplayName();
			}));
			AllSections[GroupPickerSectionType.AllCompany] = comSec;
			return comSec;
		}

		/// <summary>
		/// Like the company section, but keeps employees of other companies. It adds their
		/// addresses to employeeEmails too.
		/// </summary>
		private DirectorySection CreateExternalSection(List<DirectoryEntry> employeeEntries, Dictionary<string,bool> employeeEmails)
		{

			var company = AppServices.DirectoryService.GetCompany ();

			var extSec = new DirectorySection (AppServices.LocalizationService.Localize("inviteOtherContacts_SectionHeaderText", "Other Contacts"), DirectorySortKey.kDirectorySortKeyExternal, null, "");
			extSec.Entries.AddRange(employeeEntries.Where((e) => {
				var employee = ((EmployeeDirectoryEntry)e).Employee;

				if (employee != null) {
					if (employee.IsQuavotixTeam ()) {
						return false;
					}
					if (!string.IsNullOrEmpty (employee.EmailAddress)) {
						employeeEmails [employee.EmailAddress] = true;
					}
					// The only difference from the company section is this inverted company test.
					return ((EmployeeDirectoryEntry)e).Employee.CompanyId != company.Id;
				} else {
					return false;
				}
			}));

			AllSections[GroupPickerSectionType.ExternalContacts] = extSec;

			return extSec;
		}

		private DirectorySection CreateDeviceContactsSection(Dictionary<string, bool> employeeEmails)
		{
			// Device contacts whose e-mail address already belongs to a directory employee are
			// dropped. This depends on the company and external sections filling employeeEmails first,
			// so this section must be built after them.
			var deviceContacts = DeviceContactService.GetDeviceContacts ().Select(e => new InviteDirectoryEntry(e) as DirectoryEntry);

			// If neither directory section ran, the dictionary is empty and no device contact is
			// filtered out.
			if (employeeEmails.Keys.Count > 0) {
				deviceContacts = deviceContacts.Where (e => {
					var email = ((EmployeeDirectoryEntry)e).Employee.EmailAddress;
					if (email != null && employeeEmails.ContainsKey (email)) {
						return false;
					} else {
						return true;
					}
				}
				).ToList ();
			}

			var deviceSec = new DirectorySection (AppServices.LocalizationService.Localize("inviteDeviceContacts_SectionHeaderText", "Device Contacts"), DirectorySortKey.kDirectorySortKeyExternal, null, "");
			deviceSec.Entries.AddRange(deviceContacts);
			AllSections[GroupPickerSectionType.DeviceContacts] = deviceSec;
			return deviceSec;
		}

		/// <summary>
		/// With resetCache set, this blocks the calling thread until the directory refresh
		/// finishes.
		/// </summary>
		protected override IEnumerable<DirectoryEntry> LoadEntries (bool resetCache = false)
		{
			// Check to see if we need to refresh
			if (resetCache) {
				AppServices.DirectoryService.RefreshDataAsync ().Wait ();
			}

			using (var trace = PerfMonitor.Instance.CreateContext (this, "GroupPickerViewModel LoadEntries")) {


			var selfEmployee = GetSelf ();

			var allEnts = new List<DirectoryEntry> ();

			// Leaves out the current user, disabled employees and team accounts before any section
			// sees the list.
			var employeeEntries = directoryService.GetAllEmployees ().Where ((e) => e.Id != selfEmployee.Id).Where( e => {return (e.Flags & EmployeeFlags.Disabled) == 0; })
				.Where((e) => !e.IsQuavotixTeam()).Select ((e) => new EmployeeDirectoryEntry (e) as DirectoryEntry).ToList ();
			var employeeEmails = new Dictionary<string, bool> ();

			var sectionList = new List<DirectorySection> ();

			// SelectedSection is created only once, so the current selection survives later
			// reloads of the sections.
			if (SelectedSection == null) {
				SelectedSection = new DirectorySection ("Selected", DirectorySortKey.kDirectorySortKeyNone, null, "");
			}

			// The order matters: company and external must run before device contacts, because
			// they fill employeeEmails.
			if (mIncludeGroups) {
				var groupSection = CreateGroupSection ();
				sectionList.Add (groupSection);
			}

			if (mIncludeAllCompany) {
				var comSec = CreateCompanySection (employeeEntries, employeeEmails);
				sectionList.Add (comSec);
			}

			if (mIncludeExternal) {
				var extSec = CreateExternalSection (employeeEntries, employeeEmails);
				sectionList.Add (extSec);
			}

			if (mIncludeDevice) {
				// If building the device section throws, that section is simply left out.
				try {
					var deviceSec = CreateDeviceContactsSection (employeeEmails);	
					sectionList.Add (deviceSec);
				} catch (Exception) {
				}
			}

			// Union removes entries that appear in more than one section, so Entries holds each
			// item once.
			foreach (var s in sectionList) {
				s.Entries.Sort (DirectoryEntryComparer.Instance);
				allEnts = allEnts.Union (s.Entries).ToList ();
			}

			Entries = allEnts.OrderBy((e) => {return e;}, DirectoryEntryComparer.Instance).ToList ();

			// The suggested section is added after Entries is set, so its entries are not added a
			// second time to the searchable list.
			if(mIncludeSuggestions) {
				var suggestedSection = CreateSuggestedSection(allEnts.ToList());
				sectionList.Add(suggestedSection);
			}
			Sections = sectionList;

			employeeEmails = null;
			return Entries;
			}
		}
		/// <summary>
		/// The entries argument is not used. Sections must be a List, which is sorted in place by
		/// section order and kept as OriginalSections, the same list object that FilterBy restores.
		/// </summary>
		protected override IList<DirectorySection> GetSortedSections (IList<DirectoryEntry> entries)
		{
			if (Sections == null) {
				Sections = new List<DirectorySection> ();
			}

			var sectionList = (List<DirectorySection>)Sections;

			sectionList.Sort (IxveZa.DirectorySectionComparer.Instance);
			OriginalSections = sectionList;
			return sectionList;
		}

		protected InviteDirectoryEntry SearchPrefixEntry(string searchTerm, string domain)
		{
			var mailAddr = searchTerm;

			if (!searchTerm.Contains ("@")) {
				mailAddr = searchTerm + "@" + domain;
			} else {
				var checkDomain = searchTerm.GetEmailDomain ();
				if (string.IsNullOrEmpty (checkDomain) || domain.IndexOf(checkDomain) == 0) {
					mailAddr = searchTerm.Substring (0, searchTerm.IndexOf ("@") ) + "@" + domain;
				}
			}

			var contact = new ClDeviceContact{ EmailAddress = mailAddr } ;
			return new InviteDirectoryEntry (contact) { AutoCompleteEntry = true };
		}

		/// <summary>
		/// Builds a phone-only invite entry from the cleaned number.
		/// </summary>
		protected InviteDirectoryEntry SearchPrefixEntry(string phoneNumber)
		{
			phoneNumber = phoneNumber.GetCleanPhoneNumber ();
			var contact = new ClDeviceContact{ PhoneNumber = phoneNumber } ;
			return new InviteDirectoryEntry (contact) { AutoCompleteEntry = true };
		}

		protected List<DirectoryEntry> GetSuggestions(string searchTerm)
		{
			var searchResults = new List<DirectoryEntry> ();
			var selfDomain = GetSelf().EmailAddress.GetEmailDomain ();
			var domains = new List<string> () { selfDomain };
			// Each selected person adds their e-mail domain once, except for SMS-only users, so
			// suggestions also cover domains of people already picked; selected rooms add none.
			foreach (var entry in SelectedSection.Entries.OfType<EmployeeDirectoryEntry> ()) {
				var employee = entry.Employee;
				var domain = employee.EmailAddress?.GetEmailDomain ();
				if (!domains.Contains (domain) && !employee.IsSmsOnlyUser()) {
					domains.Add (domain);
				}
			}

			if (searchTerm.Contains ("@")) {
				var partialDomain = searchTerm.GetEmailDomain ();
				if (! string.IsNullOrEmpty (partialDomain)) {
					domains = domains.Where (domain => domain.IndexOf (partialDomain) == 0).ToList ();
					foreach (var domain in domains) {
						searchResults.Add (SearchPrefixEntry (searchTerm, domain));
					}
				} 
			} else if (PhoneNumbers.PhoneNumberUtil.GetInstance().IsLocalNumber(searchTerm)) {
				searchResults.Add (SearchPrefixEntry (searchTerm.GetCleanPhoneNumber ()));
			} else {
				foreach (var domain in domains) {
					searchResults.Add (SearchPrefixEntry (searchTerm, domain));
				}
			}

			// Makes sure at least one suggestion is always returned, using the user's own domain.
			if (searchResults.Count == 0) {
				searchResults.Add (SearchPrefixEntry (searchTerm, selfDomain));
			}

			return searchResults;
		}

		public Task<List<DirectoryEntry>> StartSearch(string searchTerm, bool includeSuggestion = false)
		{
			// Exchange swaps in this search's token source atomically and hands back the previous
			// one. Cancelling that one lets an overtaken search end as cancelled, which FilterBy
			// ignores.
			var myCt = new CancellationTokenSource ();
			var otherCt = Interlocked.Exchange (ref mCancellation, myCt);

			if (otherCt != null) {
				otherCt.Cancel ();
			}

			return ClTask.Run (() => {

				if (string.IsNullOrWhiteSpace(searchTerm)) {
					return new List<DirectoryEntry> ();
				}

				var results = new List<DirectoryEntry> ();

				// When groups are enabled, Entries hold them too, so they are searched once.
				// Entries that are already selected are skipped.
				var entries = Entries.ToList();
				for (var x = 0; x < entries.Count; x++) {
				    var item = (PickerDirectoryEntry)entries [x];
					if (IsSelected(item)) {
						continue;
					}
					if(item.IsMatch(searchTerm)) {
						results.Add(item);
					}
				}

				// Invite suggestions are generated only when they were requested and no directory
				// entry matched.
				if (includeSuggestion && results.Count == 0) {
						
					var searchResults = GetSuggestions(searchTerm);

					results.AddRange(searchResults);
				}
				return results;
			}, myCt.Token).ContinueWith((t) => {
				// The field is cleared only if it still holds this search's source, so a newer
				// search's source is not erased.
				Interlocked.CompareExchange (ref mCancellation, null, myCt);

				// For a faulted search, reading Result rethrows the error wrapped in
				// AggregateException, so the returned task faults as well.
				return t.Result;
			}, myCt.Token);
		}

		/// <summary>
		/// Replaces the selection with a new section of fresh entries. It skips the CanAddSelected
		/// rules, does not clear Selected on the old entries, and raises the added event even for
		/// an empty list.
		/// </summary>
		public void SyncSelected(List<ClEmployee> Selected) {
			SelectedSection = new DirectorySection ("Selected", DirectorySortKey.kDirectorySortKeySearchResults, null, "");
			for (var i = 0; i < Selected.Count(); i++) {
				SelectedSection.Entries.Add(new EmployeeDirectoryEntry (Selected.ElementAt (i)));
			}
			NotifySelectStateChanged (true);

		}

		/// <summary>
		/// Does nothing when both flags are unchanged. Otherwise it stores the new flags and calls
		/// StartPopulateModel.
		/// </summary>
		public void ApplyFilter(bool includeAllCompany, bool includeDevice) {
			if (mIncludeAllCompany == includeAllCompany && mIncludeDevice == includeDevice) {
				return;
			}
			mIncludeAllCompany = includeAllCompany;
			mIncludeDevice = includeDevice;
			StartPopulateModel ();
		}
	}


}
