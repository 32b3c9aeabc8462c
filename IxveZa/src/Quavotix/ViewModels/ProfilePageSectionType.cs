namespace Quavotix.ViewModels
{
	public enum ProfilePageSectionType
	{
		Name,
		Work,
		Status,
		Phone,
		Email,
		Address,
		Logout
	}
}
