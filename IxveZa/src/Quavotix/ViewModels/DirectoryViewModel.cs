using System;
using System.Linq;
using IxveZa;
using System.Collections.Generic;

namespace Quavotix.ViewModels
{
    /// <summary>
    /// Directory view model.
    /// Wrapper view model to be used by all list pages. 
    /// For example employee directory, filtered list, global chooser, AddEmployees in add to group etc
    /// 
    /// This is the entry point for man list screens. It provides ways to both include (and exclude) factors such as employees, groups and favorites
    /// </summary>
    public class DirectoryViewModel : DirectoryViewModelBase
    {

        // Have this object as a member because we want it to maintain states
        protected FavoriteEmployeesManager favoriteManager;
        protected bool mIncludeEmployees;
        protected bool mIncludeGroups;
        protected bool mIncludeFavorites;
        protected bool mIncludeZeroState;
        public bool ShowFavoriteButton = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Quavotix.ViewModels.DirectoryViewModel"/> class.
        /// </summary>
        /// <param name="service">Service.</param>
        /// <param name="includeEmployees">If set to <c>true</c> include employees.</param>
        /// <param name="includeGroups">If set to <c>true</c> include groups.</param>
        /// <param name="includeFavorites">If set to <c>true</c> include favorites.</param>
        public DirectoryViewModel(IDirectoryService directoryService, IPresenceService presenceService,
                                 bool includeEmployees = true, bool includeGroups = true, bool includeFavorites = true,
                                 bool includeZeroState = false)
            : base(directoryService, false)
        {
            this.mIncludeEmployees = includeEmployees;
            this.mIncludeGroups = includeGroups;
            this.mIncludeFavorites = includeFavorites;
            this.mIncludeZeroState = includeZeroState;

            // The presence service holds its handlers weakly, so this does not keep the view model
            // alive.
            if (presenceService != null)
            {
                presenceService.EmployeeUpdate += HandlePresenceUpdate;
            }
        }

        void HandlePresenceUpdate(object sender, EmployeeUpdateEventArgs e)
        {
            // ToDictionary throws if the update holds the same employee id twice.
            var employeesById = e.Employees.ToDictionary(employee => employee.Id);

            // Only entries already in the list are forwarded. Presence changes for people not
            // shown are dropped.
            var employeesToBeUpdated = Entries.Where(entry => entry.EntryType == DirectoryEntryType.Employee && employeesById.ContainsKey(((EmployeeDirectoryEntry)entry).Employee.Id)).ToList();
            if (employeesToBeUpdated.Count == 0)
            {
                // No employee dir entries were updated, no need to continue
                return;
            }

            var eargs = new EntryUpdateEventArgs()
            {
                Entries = employeesToBeUpdated
            };

            /*
             * This is very evil, because we shouldn't be directly handling updates here. We would like for
             * any view models that consume our directory view model to be able to handle these chnages.
             * 
             * However, the most natural way to do this is with an OnDirectoryViewModelUpdate event. We would
             * expect all this object to do is forward the EmployeeUpdateEventArgs up appropriately.
             * The issue with this is that the EmployeeUpdateEventArgs provides a ClEmployee, and if we pass that
             * up to another view model for handling we would end up havig way more significant issues with overriding
             * the cached directory service data than we already do. The DirectoryViewModelBase handles that issue
             * by providing EntryUpdateEventArgs which return a DirectoryEntry.
             * 
             * Therefore we use DirectoryViewModelBase here to handle these presence updates as well, because we have
             * DirectoryEntries easily available. We would rather not use this because it effectively erodes any notion
             * of abstraction between these view models.
             */
            OnEntriesUpdated(eargs);
        }

        void HandleEmployeeUpdate(object sender, EmployeeUpdateEventArgs e)
        {
            if (AutoRePopulateOnChange)
            {
                StartPopulateModel();
            }
        }

        #region - Overriden methods
        /// <summary>
        /// Loads the entries or in other words list for the view page to display
        /// </summary>
        protected override IEnumerable<DirectoryEntry> LoadEntries(bool resetCache = false)
        {
            // We would like to check the configuration to see if we should reset the cached data
            // Most ViewModels will choose to reset the data, favorites is a special case however
            if (resetCache)
            {
                // This blocks the loading thread until the directory refresh finishes.
                AppServices.DirectoryService.RefreshDataAsync().Wait();
            }

            ClEmployee selfEmployee = GetSelf();
            this.favoriteManager = selfEmployee.GetFavoritesManager(AppServices.DirectoryService);

            IEnumerable<DirectoryEntry> allEntries = null;

            if (mIncludeEmployees)
            {
                // Disabled employees and the signed-in user are left out.
                var empList = directoryService.GetAllEmployees().Where((e) => (e.Flags & EmployeeFlags.Disabled) == 0 && e.Id != selfEmployee.Id);
                var employees = empList.Select(e => new EmployeeDirectoryEntry(e)).OrderBy(e => e, DirectoryEntryComparer.Instance);

                // Union also removes duplicate entries, using the entries' own equality.
                allEntries = allEntries == null ? employees : allEntries.Union(employees);
            }

            if (mIncludeGroups)
            {
                var selfId = AppServices.DirectoryService.GetSelf().Id;

                // Operator precedence makes this read as IsGlobal || (AdHoc && named && owned by
                // self). Global groups are always kept, while ad hoc groups need a name and must
                // belong to the current user.
                var groupList = directoryService.GetAllGroups().Where(g => g.IsGlobal || g.GroupType == ClGroupType.AdHoc && !String.IsNullOrEmpty(g.Name) && g.EmployeeId.GetValueOrDefault() == selfId && g.EmployeeId.HasValue);
                var groups = groupList.Select(g => new GroupDirectoryEntry(g)).OrderBy(e => e, DirectoryEntryComparer.Instance);

                allEntries = allEntries == null ? groups : allEntries.Union(groups);
            }

            // With both employees and groups turned off there are no entries, only favorites.
            var entries = (allEntries ?? Enumerable.Empty<DirectoryEntry>()).ToList();

            entries.ForEach(e =>
            {
                if (e is PickerDirectoryEntry)
                {
                    ((PickerDirectoryEntry)e).Editable = false;
                }
            });

            return entries;
        }


        public virtual void AddEmptyState(DirectorySection section, DirectoryEntryType entryType)
        {
            if (!mIncludeZeroState)
            {
                return;
            }

            // mEmptyCellAtTop decides whether the placeholder goes before or after any existing
            // rows.
            if (mEmptyCellAtTop)
            {
                section.Entries.Insert(0, new EmptyStateDirectoryEntry(entryType));
            }
            else
            {
                section.Entries.Add(new EmptyStateDirectoryEntry(entryType));
            }
        }



        /// <summary>
        /// Increases the suggestion count for each employee, in a dictionary such that
        /// each sent message to that employee has a increment to their key
        /// </summary>
        private void IncreaseSuggestionCount(Dictionary<int, int> dictionary, int key, int amount = 1)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = dictionary[key] + amount;
            }
            else
            {
                dictionary[key] = amount;
            }
        }

        protected override IList<DirectorySection> GetSortedSections(IList<DirectoryEntry> entries)
        {
            var sections = new List<DirectorySection>();

            // Suggestions come first, and they are added only when there is at least one
            // suggestion.
            var suggestedSection = new SuggestedSection(entries, true, true, AppServices.LocalizationService.Localize("inviteSuggestions_HeaderText", "Suggestions"));
            if (suggestedSection.Entries.Count > 0)
            {
                sections.Add(suggestedSection);
            }

            if (mIncludeGroups)
            {
                var groupSections = GroupSection.GenerateSections(entries.Where(e => e.EntryType == DirectoryEntryType.Group), AppServices.InboxService);

                // If the All Groups section is empty, it gets the generic group placeholder, and
                // My Groups then uses the generic placeholder too instead of the join-group
                // prompt. That way the join prompt appears only while some groups exist to join.
                bool hasJoinGroupEmptyState = true;
                if (groupSections.ContainsKey(GroupSection.AllGroups) && groupSections[GroupSection.AllGroups].Entries.Count == 0)
                {
                    AddEmptyState(groupSections[GroupSection.AllGroups], DirectoryEntryType.GroupEmpty);
                    hasJoinGroupEmptyState = false;
                }
                // Indexing MyGroups directly assumes GenerateSections always creates that key.
                if (groupSections[GroupSection.MyGroups].Entries.Count == 0)
                {
                    if (hasJoinGroupEmptyState)
                    {
                        AddEmptyState(groupSections[GroupSection.MyGroups], DirectoryEntryType.JoinGroupEmpty);
                    }
                    else
                    {
                        AddEmptyState(groupSections[GroupSection.MyGroups], DirectoryEntryType.GroupEmpty);
                    }
                }

                sections.AddRange(groupSections.Values.OrderBy(g => g.Title));
            }

            if (mIncludeEmployees)
            {
                var title = "Contacts";

                // Employee sections are sorted by Index; only the section with index "1" gets the
                // empty-state row.
                var employeeSeciton = DirectorySection.GenerateSections(entries.Where(e => e.EntryType == DirectoryEntryType.Employee), title, 1000000).Values.OrderBy(g => g.Index).ToList();

                foreach (var section in employeeSeciton)
                {
                    if (section.Index.Equals("1"))
                    {
                        if (section.Entries.Count == 0)
                        {
                            AddEmptyState(section, DirectoryEntryType.EmployeeEmpty);
                        }
                    }
                }

                sections.AddRange(employeeSeciton);
            }

            // If the first section has no title, it is moved to the end so that titled sections
            // come first.
            if (sections.Count > 0 && String.IsNullOrWhiteSpace(sections[0].Title))
            {
                var firstSection = sections[0];
                sections.RemoveAt(0);
                sections.Add(firstSection);
            }

            // the favorites section to display at all time would be inserted first
            if (this.mIncludeFavorites && this.favoriteManager != null && this.favoriteManager.Count > 0)
            {
                var favoritesSection = new FavoritesSection("My Favorites", "\xE32F");
                var favoriteEntries = this.favoriteManager.Select((e) => new EmployeeDirectoryEntry(e)).ToList();
                foreach (var favorite in favoriteEntries)
                {
                    favoritesSection.Entries.Add(favorite);
                }
                sections.Insert(0, favoritesSection);
            }

            return sections;
        }
        #endregion

        public ClEmployee GetSelf()
        {
            return AppServices.DirectoryService.GetSelf();
        }

        /// <summary>
        /// Checks if an employee is a favorite of the current user
        /// </summary>
        /// <returns><c>true</c>, if favorite was ised, <c>false</c> otherwise.</returns>
        public bool IsFavorite(ClEmployee employee)
        {
            return this.favoriteManager.Contains(employee);
        }

        /// <summary>
        /// Marks an employee as favorite or removes from favorites and saves to directory service
        /// </summary>
        /// <param name="employee">Employee.</param>
        /// <param name="isFavorite">If set to <c>true</c> is favorite.</param>
        public void SetFavorite(ClEmployee employee, bool isFavorite)
        {
            if (isFavorite)
            {
                this.favoriteManager.Add(employee);
            }
            else
            {
                this.favoriteManager.Remove(employee);
            }

            // the favorite manager doesnt store the favorite entries in the self employee directly. hence the save
            ClEmployee self = this.GetSelf();
            // The manager's list is copied back onto the fresh self record before saving;
            // otherwise the change is not persisted. The save is started without being awaited.
            self.FavoriteEmployeeIds = this.favoriteManager.Employee.FavoriteEmployeeIds;
            AppServices.DirectoryService.SaveAsync(new List<ClEmployee> { self });
        }

		public void ApplyFilter(bool includeEmployees = true, bool includeGroups = true, bool includeFavorites = true)
		{
			this.mIncludeEmployees = includeEmployees;	
			this.mIncludeGroups = includeGroups;
			this.mIncludeFavorites = includeFavorites;
			// Changing the filter always repopulates the model, even if the flags stay the same.
			StartPopulateModel();
		}

        public IList<EmployeeDirectoryEntry> GetEmployeesForTabType(DirectoryTabType tabType)
        {
            switch (tabType)
            {
                case DirectoryTabType.kDirectoryTabTypeCompany:
                    return GetCompanyEmployees();

                case DirectoryTabType.kDirectoryTabTypeFrequent:
                    return GetSuggestedEmployees();

                case DirectoryTabType.kDirectoryTabTypeQuavotixUser:
                    return GetQuavotixUsers();

                case DirectoryTabType.kDirectoryTabTypeOther:
                    return GetAllEmployees();
            }

            return new List<EmployeeDirectoryEntry>();
        }


        public IList<EmployeeDirectoryEntry> GetAllEmployees()
        {
            List<EmployeeDirectoryEntry> allEmployees = new List<EmployeeDirectoryEntry>();

            var myself = AppServices.DirectoryService.GetSelf();

            Dictionary<string, bool> emailExists = new Dictionary<string, bool>();

            // Keeps external employees, meaning another company and not the Quavotix team. Their
            // e-mail addresses, where they have one, are recorded so that matching device contacts
            // can be skipped. Add throws on a repeated address.
            var inmodelEmployees = Entries.Where(e =>
            {
                if (e is EmployeeDirectoryEntry)
                {
                    var entry = e as EmployeeDirectoryEntry;
                    if (entry.Employee.CompanyId != myself.CompanyId && !entry.Employee.IsQuavotixTeam())
                    {
                        if (entry.Employee.EmailAddress != null)
                        {
                            emailExists.Add(entry.Employee.EmailAddress, true);
                        }
                        return true;
                    }
                }

                return false;
            }).Select(e => e as EmployeeDirectoryEntry).ToList();

            allEmployees.AddRange(inmodelEmployees);

            try
            {
                // The device contact query runs lazily inside the try, so any failure there just
                // leaves out device contacts without raising an error.
                var deviceContactsDirEntries = AppServices.DeviceContactService.GetDeviceContacts().Where(
                                                        e =>
                                                        {
                                                            string emailOrPhoneEmail = e.GetEmailAddressOrPhoneEmail();

                                                            if (!String.IsNullOrEmpty(emailOrPhoneEmail) && emailExists.ContainsKey(emailOrPhoneEmail))
                                                            {
                                                                return false;
                                                            }
                                                            return true;
                                                        }).Select(e => new EmployeeDirectoryEntry(e.Copy()));

                allEmployees.AddRange(deviceContactsDirEntries);
            }
            catch (Exception)
            {
            }

            return allEmployees.OrderBy(e => e, DirectoryEntryComparer.Instance).ToList();
        }


        public IList<EmployeeDirectoryEntry> GetCompanyEmployees()
        {
            ClEmployee self = AppServices.DirectoryService.GetSelf();
            ClCompany selfCompany = AppServices.DirectoryService.GetCompany(self.CompanyId);

            var colleagues = new List<EmployeeDirectoryEntry>();
            if (selfCompany != null)
            {
                // Group entries in the list are skipped.
                var sortedClEmployees = Entries.Where(e => e is EmployeeDirectoryEntry && ((EmployeeDirectoryEntry)e).Employee.CompanyId == selfCompany.Id).OrderBy(e => e, DirectoryEntryComparer.Instance).ToList();
                foreach (var entry in sortedClEmployees)
                {
                    if (entry is EmployeeDirectoryEntry)
                    {
                        colleagues.Add(entry as EmployeeDirectoryEntry);
                    }
                }
            }

            return colleagues;
        }

        public IList<EmployeeDirectoryEntry> GetSuggestedEmployees()
        {
            var sectionGenerator = new SuggestedSection(this.Entries, true, false, "Suggestions");
            var suggestedEmployees = new List<EmployeeDirectoryEntry>();
            foreach (var entry in sectionGenerator.Entries)
            {
                if (entry is EmployeeDirectoryEntry)
                {
                    suggestedEmployees.Add(entry as EmployeeDirectoryEntry);
                }
            }
            return suggestedEmployees;
        }

        public IList<EmployeeDirectoryEntry> GetQuavotixUsers()
        {
            return GetAllEmployees().Where(e => e.Employee.IsConfirmed).ToList();
        }
    }
}
