namespace IxveZa
{
	/// <summary>
	/// The user's activity kept with the settings; nothing records into it yet.
	/// </summary>
	public class ClUserActivity
	{
	}
}
