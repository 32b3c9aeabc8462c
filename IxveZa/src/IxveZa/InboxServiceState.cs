namespace IxveZa
{
	public enum InboxServiceState
	{
		Uninitialized,
		Initialized,
		LoadedFromCache,
		Loaded
	}
}
