using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// A room or group: a global (public) room, a private group, an ad hoc chat or call group, or
	/// the company-wide Everyone group.
	/// </summary>
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class ClGroup : ClEntity
	{
		public ClGroup()
		{
		}

		public ClGroup(ClGroupType type, bool requiresOwner = false)
		{
			GroupType = type;
			RequiresOwner = requiresOwner;
		}

		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonProperty(PropertyName = "description")]
		public string Description { get; set; }

		[JsonProperty(PropertyName = "group_type")]
		public ClGroupType GroupType { get; set; }

		/// <summary>
		/// The creator of an ad hoc group; null for groups nobody owns.
		/// </summary>
		[JsonProperty(PropertyName = "employee_id")]
		public int? EmployeeId { get; set; }

		/// <summary>
		/// When set, the group must keep at least one owner (GroupManager.Validate checks it).
		/// </summary>
		[JsonProperty(PropertyName = "requires_owner")]
		public bool RequiresOwner { get; private set; }

		/// <summary>
		/// Global and Everyone groups are listed in the directory for the whole company.
		/// </summary>
		public bool IsGlobal
		{
			get { return GroupType == ClGroupType.Global || GroupType == ClGroupType.Everyone; }
		}

		/// <summary>
		/// Set only on groups made from a device calendar event; never sent to the backend.
		/// </summary>
		public CalendarEvent CalendarEvent { get; set; }

		public ClGroup Copy()
		{
			return (ClGroup)MemberwiseClone();
		}

		public override string GetDisplayName()
		{
			return GetDisplayName(null);
		}

		/// <summary>
		/// Unnamed (ad hoc) groups are shown by their members' first names.
		/// </summary>
		public string GetDisplayName(GroupManager groupManager)
		{
			if (!string.IsNullOrWhiteSpace(Name))
				return Name;

			var members = (groupManager ?? new GroupManager(this)).MembersToString();
			return string.IsNullOrEmpty(members) ? "Group" : members;
		}
	}
}
