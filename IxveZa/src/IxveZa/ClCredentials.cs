namespace IxveZa
{
	/// <summary>
	/// Neither value is checked, and both stay settable after construction.
	/// </summary>
	public class ClCredentials : IClCredentials
	{
		public ClCredentials(string userName, string password)
		{
			UserName = userName;
			Password = password;
		}

		public string UserName { get; set; }

		public string Password { get; set; }
	}
}
