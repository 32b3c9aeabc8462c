namespace IxveZa
{
	/// <summary>
	/// What happened to the entity of a SyncUpdateAction (JSON "a").
	/// </summary>
	public enum SyncUpdateActionType
	{
		Create = 1,
		Update = 2,
		Delete = 3
	}
}
