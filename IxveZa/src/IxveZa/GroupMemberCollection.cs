using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// A collection of group member records keyed by the employee id.
	/// </summary>
	public class GroupMemberCollection : UniqueCollection<int, ClGroupMember>
	{
		/// <summary>
		/// Keyed by EmployeeId, so at most one record is kept per employee.
		/// </summary>
		public GroupMemberCollection(IList<ClGroupMember> list)
			: base(m => m.EmployeeId, list)
		{
		}
	}
}
