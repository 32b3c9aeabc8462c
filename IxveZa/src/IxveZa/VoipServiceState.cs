namespace IxveZa
{
	/// <summary>
	/// Active while messaging is online and no cellular call is in progress.
	/// </summary>
	public enum VoipServiceState
	{
		Inactive = 0,
		Active = 1
	}
}
