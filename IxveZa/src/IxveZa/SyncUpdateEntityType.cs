namespace IxveZa
{
	/// <summary>
	/// The kind of entity a SyncUpdateAction refers to (JSON "t").
	/// </summary>
	public enum SyncUpdateEntityType
	{
		Employee = 1,
		Group = 2
	}
}
