namespace Quavotix.ViewModels
{
	public class ProfilePageSectionHeaderEntry : ProfilePageSectionEntry
	{
		public ProfilePageSectionHeaderEntry(ProfilePageSection section)
		{
			Section = section;
			// The title is copied once. A later change to the section's Title is not picked up
			// here.
			SectionTitle = section.Title;
			Editable = false;
		}

		public string SectionTitle { get; private set; }
	}
}
