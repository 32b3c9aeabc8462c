namespace IxveZa
{
	/// <summary>
	/// What the app may do right now. A struct, so two equal states compare equal and
	/// SetNewState raises no event for them.
	/// </summary>
	public struct AppState
	{
		public AppState (AppRunMode runMode, bool isRestricted)
		{
			RunMode = runMode;
			IsRestricted = isRestricted;
		}

		public AppRunMode RunMode { get; private set; }
		public bool IsRestricted { get; private set; }
	}
}
