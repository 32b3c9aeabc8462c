namespace Quavotix.ViewModels
{
	/// <summary>
	/// The last row of a section that takes more entries while it is edited; tapping it adds one.
	/// </summary>
	public class ProfilePageSectionAddEntry : ProfilePageSectionEntry
	{
		public ProfilePageSectionAddEntry(ProfilePageSection section)
		{
			Section = section;
			Name = "Add";
			Editable = false;
		}
	}
}
