using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// Represents a row in the GroupMember's table
	/// </summary>
	public class ClGroupMember : ClEntity
	{
		/// <summary>
		/// The setter is internal, so code outside this assembly can't change a member's type.
		/// </summary>
		[JsonProperty (PropertyName = "member_type")]
		public ClGroupMemberType MemberType { get; internal set; }

		[JsonProperty (PropertyName = "group_id")]
		public int GroupId { get; set; }

		[JsonProperty (PropertyName = "employee_id")]
		public int EmployeeId { get; set; }

		/// <summary>
		/// Gets the employee if it's known.  Not all group members represent
		/// an internal employee right away, so it's not guarenteed that this will
		/// be set, only used to when calling the group editor. Mark it with JsonIgnore
		/// because this shouldn't be serialized.
		/// </summary>
		/// <value>The employee.</value>
		[JsonIgnore]
		public ClEmployee Employee { get; set; }

		public ClGroupMember()
		{

		}

		/// <summary>
		/// Gets the display name for this table.  This provides the Employee's display name if
		/// it's set, ortherwise it just returns the EmployeeID.
		/// </summary>
		/// <returns>The display name.</returns>
		public override string GetDisplayName()
		{
			if (Employee != null)
				return Employee.GetDisplayName();
			
			// Falls back to the numeric id when no employee object is attached.
			return EmployeeId.ToString();
		}
	}
}
