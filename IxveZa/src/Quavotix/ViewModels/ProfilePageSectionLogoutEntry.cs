namespace Quavotix.ViewModels
{
	/// <summary>
	/// The row that signs the user out.
	/// </summary>
	public class ProfilePageSectionLogoutEntry : ProfilePageSectionEntry
	{
		public ProfilePageSectionLogoutEntry()
		{
			Name = "Logout";
			Editable = false;
		}
	}
}
