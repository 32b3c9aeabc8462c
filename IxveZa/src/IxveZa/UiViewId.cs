namespace IxveZa
{
	/// <summary>
	/// Screens whose first-visit hints were shown; stored by name in ClSettings.ViewsSeen.
	/// </summary>
	public enum UiViewId
	{
		DN_InboxFragment,
		DN_DirectoryFragment
	}
}
