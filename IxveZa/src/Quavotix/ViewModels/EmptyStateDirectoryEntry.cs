namespace Quavotix.ViewModels
{
	/// <summary>
	/// Placeholder row of an empty section; the type says which prompt it shows.
	/// </summary>
	public class EmptyStateDirectoryEntry : DirectoryEntry
	{
		readonly DirectoryEntryType mEntryType;

		public EmptyStateDirectoryEntry(DirectoryEntryType entryType)
		{
			mEntryType = entryType;
		}

		public override DirectoryEntryType EntryType
		{
			get { return mEntryType; }
		}
	}
}
