using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxveZa
{
	/// <summary>
	/// A GroupManager is used to manage all interactions with a group beyond simply reading and writing
	/// the group to the database.  This is primarily used for creating, joining, and leaving groups.
	/// </summary>
	public class GroupManager
	{
		//
		// Public Properties
		//

		/// <summary>
		/// Gets the group.
		/// </summary>
		/// <value>The group.</value>
		public ClGroup Group { get; private set; }

		/// <summary>
		/// Stored records keyed by employee id, as loaded by Refresh; compared against Members to
		/// work out which records are new and which were removed.
		/// </summary>
		private GroupMemberCollection MemberRecords { get; set; }

		/// <summary>
		/// Gets a list of employees in this group, doesn't have the bool to determine owner or not.
		/// </summary>
		public GroupMemberEmployeeCollection Members { get; private set; }

		/// <summary>
		/// Gets a list of owners of this group, doesn't include non-demployees
		/// </summary>
		public GroupOwnerEmployeeCollection Owners { get; private set; }

		/// <summary>
		/// Gets the permissions that the current user has for this group.
		/// </summary>
		public GroupPermissions Permissions
		{
			get
			{
				// Computed fresh on every read, so it follows any change to Owners or Members
				// without a Refresh.
				var self = dirService.GetSelf();
				// Every user, including one not in the group, may create, add members and join.
				var perms = GroupPermissions.Create | GroupPermissions.AddMember | GroupPermissions.Join;
				if (Owners.Contains(self))
				{
					// owners can do anything
					perms |= GroupPermissions.Edit | GroupPermissions.Delete | GroupPermissions.RemoveMember | GroupPermissions.AddOwner | GroupPermissions.RemoveOwner;
					// The last remaining owner cannot leave, so a group that needs an owner is
					// never left with none; two owners give Leave, one does not.
					if(Owners.Count > 1)
						perms |= GroupPermissions.Leave;
				}
				else if(Members.Contains(self))
				{
					// regular members can only leave the group
					perms |= GroupPermissions.Leave;
				}
				return perms;
			}
		}

		// service reference

		private IDirectoryService dirService = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="IxveZa.GroupManager"/> class.
		/// </summary>
		/// <param name="group">Group.</param>
		/// <param name="dirService">Dir service.</param>
		public GroupManager(ClGroup group, IDirectoryService dirService = null)
		{
			// Falls back to the app-wide directory service when none is passed in, for example
			// from tests.
			this.dirService = dirService ?? AppServices.DirectoryService;

			this.Group = group;
			// Loads members and owners straight away, so Permissions and the collections are
			// usable as soon as construction finishes.
			this.Refresh();
		}

		//
		// Public methods
		//
		public bool HasPermission(GroupPermissions perm)
		{
			// All the bits in perm have to be present, so a combined flag only passes when every
			// one of its parts is granted.
			return (this.Permissions & perm) == perm;
		}

		public bool IsOwner(ClEmployee employee)
		{
			return this.Owners.Contains(employee);
		}

		public bool IsMember(ClEmployee employee)
		{
			return this.Members.Contains(employee);
		}

		/// <summary>
		/// Returns the number of external users that has been added to this group.
		/// </summary>
		/// <returns></returns>
		public int NumExternalUsers()
		{
			ClEmployee self = this.dirService.GetSelf();
			// Counts members whose company differs from the current user's; two members from
			// another company give 2.
			return this.Members.Where(e => e.CompanyId != self.CompanyId).Count();
		}

		/// <summary>
		/// Refreshs this instance loading all the data for it from the directory service.
		/// </summary>
		public void Refresh()
		{
			if (Group == null)
			{
				// With no group, Members, Owners and MemberRecords are left as they were and may
				// still be null.
				return;
			}
			var group = dirService.GetGroup(this.Group.Id);
			// A group missing from the directory is replaced by an empty one of the same type, and
			// its id is not kept.
			if (group == null)
				this.Group = new ClGroup(Group.GroupType);
			else
				this.Group = group.Copy();


			// Ordered by creation date, so Members and Owners list people in the order they
			// joined.
			var list = dirService.GetGroupMembers(this.Group).OrderBy(m => m.DateCreated).ToList();

			MemberRecords = new GroupMemberCollection(list);

			// Records whose employee can't be found are dropped, so Members may hold fewer entries
			// than MemberRecords.
			Members = new GroupMemberEmployeeCollection(list
													.Select(mr => new { mr, e = dirService.GetEmployeeById(mr.EmployeeId) })
													.Where(a => a.e != null)
													.Select(a => a.e).ToList(), this);
			// Unknown owners give null here; the collection skips them, as Members holds only
			// known employees.
			Owners = new GroupOwnerEmployeeCollection(list.
													  Where(m => m.MemberType == ClGroupMemberType.Owner).
													  Select(m => dirService.GetEmployeeById(m.EmployeeId)).ToList(), this);
		}

		/// <summary>
		/// Validates this instance.  Throws an InvalidOperationException if there are any failures
		/// </summary>
		/// <param name="throwException">If set to <c>true</c> throw exception.</param>
		public List<string> Validate(bool throwException = false)
		{
			if (this.dirService == null)
				this.dirService = AppServices.DirectoryService;
			
			var reasons = new List<string>();
			if (Group.IsGlobal && string.IsNullOrEmpty(Group.Name))
			{
				reasons.Add("Group name is empty");
			}

			var list = this.dirService.GetAllGroups();
			// Names are compared case-insensitively and only between global groups; the group's
			// own id is left out so it doesn't clash with itself when saved.
			if (Group.IsGlobal && list.Where(g=>g.IsGlobal && g.Id != Group.Id && String.Equals(g.Name, Group.Name, StringComparison.OrdinalIgnoreCase)).Any())
			{
				reasons.Add("Group with this name already exists");
			}

			// The owner check is only made when there are members, so at most one of these two
			// reasons is added.
			if (Members.Count == 0)
				reasons.Add("Group has no members");
			else if (this.Group.RequiresOwner && Owners.Count == 0)
				reasons.Add("Group has no owner(s)");

			// Even with throwException, every reason is gathered first so the message lists them
			// all, one per line.
			if (throwException && reasons.Count > 0)
				throw new System.InvalidOperationException(String.Join("\n", reasons));

			return reasons;
		}

		/// <summary>
		/// Generates a list of group member objects based on the members and owners set.
		/// </summary>
		/// <returns>The group members.</returns>
		private IEnumerable<ClGroupMember> GenerateGroupMembers()
		{
			return Members.Select(e =>
				{
					// An existing record is reused unchanged, so a member's type is not updated
					// here even if they were promoted or demoted.
					ClGroupMember gm = MemberRecords.GetByKey(e.Id);
					if(gm == null)
					{
						gm = new ClGroupMember
						{
							GroupId = this.Group.Id,
							EmployeeId = e.Id,
							Employee = e.IsNew() ? e : null, // if it's a new employee then push it here, otherwise it should be in the directory
							MemberType = Owners.ContainsKey(e.UniqueHash()) ? ClGroupMemberType.Owner : ClGroupMemberType.Regular,
						};
					}
					return gm;
				}).ToList();
		}

		private IEnumerable<ClGroupMember> GenerateRemovedGroupMembers()
		{
			// Members is keyed by string, so the int employee id is turned into a string before
			// the lookup.
			return MemberRecords.Where(mr => !Members.ContainsKey(mr.EmployeeId.ToString())).ToList();
		}

		//
		// Remote methods
		//

		/// <summary>
		/// Create a new group.  Group properties are saved, and the members are added.
		/// </summary>
		public Task CreateGroupAsync()
		{
			Validate(true);

			if (!HasPermission(GroupPermissions.Create))
				throw new InvalidOperationException("You don't have permission to create this group");

			var members = GenerateGroupMembers();

			return dirService.CreateGroupAsync(Group, members).ContinueWith(t =>
				{
					// A fault is rethrown wrapped on the main thread, and the returned task faults
					// with it.
					if (!t.IsFaulted)
						this.Refresh();

					else
						throw new Exception("CreateGroupAsynce failed ", t.Exception);
				}, AppServices.MainThreadScheduler);
		}

		/// <summary>
		/// Saves the group attributes.  Can be the name, description, or photo.
		/// </summary>
		/// <returns>The group attributes.</returns>
		public Task SaveGroupAttributesAsync()
		{
			// Validation runs before the IsNew check, so an invalid new group reports its
			// validation errors first.
			Validate(true);

			if (Group.IsNew())
				throw new InvalidOperationException("You must create the group first");

			if (!HasPermission(GroupPermissions.Edit))
				throw new InvalidOperationException("You don't have permission to edit this group");

			return dirService.SaveGroupAttributesAsync(Group);
		}

		private void AddMembers(IList<ClEmployee> selectedList)
		{
			UniqueCollection<string, ClEmployee> selected = new UniqueCollection<string, ClEmployee>(employee => employee.UniqueHash(), selectedList);
			UniqueCollection<string, ClEmployee> oldOwners = new UniqueCollection<string, ClEmployee>(employee => employee.UniqueHash(), this.Owners);
			// Only an existing owner rebuilds the lists: Members is replaced by the selection, the
			// current user stays an owner, and other owners are kept only if they were selected.
			// For anyone else the selection is simply appended.
			if(oldOwners.Contains(AppServices.DirectoryService.GetSelf()))
			{
				this.Members.Clear();
				this.Owners.Add(AppServices.DirectoryService.GetSelf());
				this.Owners.AddRange(oldOwners.Where(o => selected.ContainsKey(o.UniqueHash())));
			}
			this.Members.AddRange(selected);
		}

		/// <summary>
		/// Adds the selected member to the group, and calls save on the Group's Members
		/// </summary>
		/// <param name="selectedList">Selected list.</param>
		/// <param name="doneCallback">Done callback.</param>
		public async Task AddAndCreateORSaveGroupMembers(IList<ClEmployee> selectedList, Action doneCallback = null)
		{
			try
			{
				// An existing group is reloaded first so the additions apply to the server's
				// current member list.
				if (!this.Group.IsNew())
					this.Refresh();
					
				this.AddMembers(selectedList);
							
				if (this.Group.IsNew()) {
					// ConfigureAwait(false) means the code after this may not be on the main
					// thread, which is why the callback is posted to the main thread scheduler.
					await this.CreateGroupAsync().ConfigureAwait(false);
				} else {
					await this.SaveGroupMembersAsync().ConfigureAwait(false);
				}

				if (doneCallback != null) 
					await ClTaskFactory.Default.StartNew(doneCallback, AppServices.MainThreadScheduler);
			} 
			catch (Exception e)
			{
				AppServices.Log.Error (LogCategory.Ui, "Exception while saving the group members: {0}", e);
				// The error is logged here and rethrown, so callers still see the failure.
				throw e;
			}
		}

		public string MembersToString()
		{
			var list = from e in this.Members
						select e.GetDisplayName(ClPersonNameFormat.First);
			// Names are sorted alphabetically, not kept in join order.
			return string.Join(", ", list.OrderBy(s => s));
		}

		public static string GetSuggestedConfCallSubject(ClEmployee owner, int callNumber = 0)
		{
			string name = String.Format("{0}'s Conf Call", owner.GetDisplayName(ClPersonNameFormat.FirstLastInitial));
			var testName = name + " " + callNumber;
			// Call number 0 gives the bare name; later tries add " 1", " 2", and so on.
			if(callNumber == 0) 
				testName = name;
			// Recurses until a name no group already uses (ignoring case) is found, so it ends
			// only once a free number is reached.
			if(AppServices.DirectoryService.GetAllGroups().Where(g => !string.IsNullOrEmpty(g.Name) && string.Equals(g.Name.ToLower(), testName.ToLower())).FirstOrDefault() != null)
			{
				callNumber++;
				return GetSuggestedConfCallSubject(owner, callNumber);
			}
			return testName;
		}

		public bool IsOneOnOne()
		{
			// Counts as one-on-one only for an ad hoc group with no name and at most two members.
			return this.Group.GroupType == ClGroupType.AdHoc && this.Members.Count <= 2 && string.IsNullOrEmpty(this.Group.Name);
		}

		public bool CanLeaveGroup(ClEmployee employee = null)
		{
			if(employee == null)
				employee = AppServices.DirectoryService.GetSelf();

			if(employee != null)
			{
				// Nobody may leave an Everyone group, and this check also refuses every owner,
				// even when there are other owners.
				if(this.Group.GroupType == ClGroupType.Everyone || this.IsOwner(employee))
					return false;
			} 
			// When there is no current user this returns true.
			return true;
		}
		public ClEmployee GetFirstEmployeeNotSelf()
		{
			return this.Members.Where(f => { if(!f.IsSelf()) return true; return false;}).FirstOrDefault();
		}

		/// <summary>
		/// Saves the group members by pushing the entire Members and Owners list to the server.
		/// </summary>
		public Task SaveGroupMembersAsync()
		{
			Validate(true);

			var addedMembers = GenerateGroupMembers();
			var removedMembers = GenerateRemovedGroupMembers();

			// Only records created in GenerateGroupMembers are new, so owners who already had
			// records don't count here.
			bool hasAddedOwner = addedMembers.Any(m => m.MemberType == ClGroupMemberType.Owner && m.IsNew());

			if (hasAddedOwner && !HasPermission(GroupPermissions.AddOwner))
				throw new InvalidOperationException("You don't have permission to add owners to this group");

			bool hasRemovedMember = removedMembers.Any();

			if (hasRemovedMember && !HasPermission(GroupPermissions.RemoveMember))
				throw new InvalidOperationException("You don't have permission to remove members from this group");

			// Removal only needs RemoveMember or RemoveOwner when someone is actually being
			// removed.
			bool hasRemovedOwner = removedMembers.Any(m => m.MemberType == ClGroupMemberType.Owner);

			if (hasRemovedOwner && !HasPermission(GroupPermissions.RemoveOwner))
				throw new InvalidOperationException("You don't have permission to remove owners from this group");


			// As in CreateGroupAsync, a fault is rethrown wrapped and the group isn't refreshed.
			return dirService.SaveGroupMembersAsync(Group, addedMembers, removedMembers).ContinueWith(t =>
				{
					if (!t.IsFaulted)
						this.Refresh();
					else
						throw new Exception("SaveGroupMembersAsync failed ", t.Exception);
				}, AppServices.MainThreadScheduler);

		}

		/// <summary>
		/// Joins the current user to the group.
		/// </summary>
		public Task JoinAsync()
		{
			if (!HasPermission(GroupPermissions.Join))
				throw new InvalidOperationException("You don't have permission to join this group");

			return dirService.JoinGroupAsync(Group);
		}
		/// <summary>
		/// Leaves the group.
		/// </summary>
		public Task LeaveAsync()
		{
			if (!HasPermission(GroupPermissions.Leave))
				throw new InvalidOperationException("You can't leave this group, because you are the only owner");
			
			return dirService.LeaveGroupAsync(Group);
		}
	}
}
