namespace IxveZa
{
	/// <summary>
	/// The app ships no translations, so every key gives its default text, which callers have
	/// already formatted with the replacements.
	/// </summary>
	public class ClLocalizationService : ILocalizationService
	{
		public string Localize (string key, string defaultText = "")
		{
			return defaultText;
		}

		public string Localize (string key, string[] replacements = null, string defaultText = "")
		{
			return defaultText;
		}
	}
}
