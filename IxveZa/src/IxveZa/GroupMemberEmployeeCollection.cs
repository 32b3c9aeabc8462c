using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// A group's members keyed by ClEmployee.UniqueHash. Owners are members too, so clearing the
	/// members also clears the manager's owners.
	/// </summary>
	public class GroupMemberEmployeeCollection : UniqueCollection<string, ClEmployee>
	{
		readonly GroupManager manager;

		public GroupMemberEmployeeCollection(List<ClEmployee> employees, GroupManager manager)
			: base(e => e.UniqueHash(), employees)
		{
			this.manager = manager;
		}

		public override void Clear()
		{
			base.Clear();
			if (manager != null && manager.Owners != null)
				manager.Owners.Clear();
		}
	}
}
