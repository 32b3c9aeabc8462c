namespace Quavotix.ViewModels
{
	/// <summary>
	/// The header row a flattened list shows above a section's entries.
	/// </summary>
	public class SectionHeaderDirectoryEntry : DirectoryEntry
	{
		public SectionHeaderDirectoryEntry(DirectorySection section)
		{
			SectionTitle = section.Title;
		}

		public string SectionTitle { get; private set; }

		public override DirectoryEntryType EntryType
		{
			get { return DirectoryEntryType.SectionHeader; }
		}
	}
}
