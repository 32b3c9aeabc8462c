using System;
using IxveZa;

namespace Quavotix.ViewModels
{
	public class GroupDirectoryEntry : PickerDirectoryEntry
	{
		public GroupDirectoryEntry(ClGroup group)
		{
			Group = group;
		}

		public ClGroup Group { get; private set; }

		public override DirectoryEntryType EntryType
		{
			get { return DirectoryEntryType.Group; }
		}

		public override object Object
		{
			get { return Group; }
		}

		protected override string Key
		{
			get { return "g:" + Group.Id; }
		}

		/// <summary>
		/// A group is picked on its own, never together with people or other groups.
		/// </summary>
		public override bool AllowsMultipleSelection
		{
			get { return false; }
		}

		public override bool IsMatch(string term)
		{
			return string.IsNullOrEmpty(term) ||
				(!string.IsNullOrEmpty(Group.Name) && Group.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0);
		}
	}
}
