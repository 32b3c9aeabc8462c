namespace Quavotix.ViewModels
{
	public enum DirectoryTabType
	{
		kDirectoryTabTypeCompany,
		kDirectoryTabTypeFrequent,
		kDirectoryTabTypeQuavotixUser,
		kDirectoryTabTypeOther
	}
}
