namespace Quavotix.ViewModels
{
	/// <summary>
	/// The sections of the contact picker (GroupPickerViewModel.AllSections).
	/// </summary>
	public enum GroupPickerSectionType
	{
		Suggested,
		Groups,
		AllCompany,
		ExternalContacts,
		DeviceContacts
	}
}
