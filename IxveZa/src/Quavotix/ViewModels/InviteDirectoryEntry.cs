using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// A device contact to invite.
	/// </summary>
	public class InviteDirectoryEntry : EmployeeDirectoryEntry
	{
		public InviteDirectoryEntry(ClDeviceContact contact)
			: base(contact)
		{
		}

		/// <summary>
		/// Marks a suggestion made up from the search text (an address or a number).
		/// </summary>
		public bool AutoCompleteEntry { get; set; }

		public override DirectoryEntryType EntryType
		{
			get { return DirectoryEntryType.Invite; }
		}
	}
}
