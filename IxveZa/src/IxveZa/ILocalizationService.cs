
/*
 * Looks up localized text by key, with default text and optional replacement values.
 */
namespace IxveZa
{
	public interface ILocalizationService
	{
		string Localize(string key, string defaultText = "");
		string Localize(string key, string[] replacements = null, string defaultText = "");
	}
}
