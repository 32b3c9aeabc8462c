namespace Quavotix.ViewModels
{
	/// <summary>
	/// Section order in a list, first to last.
	/// </summary>
	public enum DirectorySortKey
	{
		kDirectorySortKeyNone,
		kDirectorySortKeySearchResults,
		kDirectorySortKeyGroups,
		kDirectorySortKeyCompany,
		kDirectorySortKeyExternal
	}
}
