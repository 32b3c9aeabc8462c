using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// A group's owners keyed by ClEmployee.UniqueHash. An owner is also a member, so adding an
	/// owner adds it to the manager's members as well.
	/// </summary>
	public class GroupOwnerEmployeeCollection : UniqueCollection<string, ClEmployee>
	{
		readonly GroupManager manager;

		public GroupOwnerEmployeeCollection(List<ClEmployee> employees, GroupManager manager)
			: base(e => e.UniqueHash(), employees)
		{
			this.manager = manager;
		}

		public override void Add(ClEmployee employee)
		{
			base.Add(employee);
			// manager is still null while the base constructor adds the loaded owners, who are
			// already members.
			if (employee != null && manager != null && manager.Members != null)
				manager.Members.Add(employee);
		}
	}
}
