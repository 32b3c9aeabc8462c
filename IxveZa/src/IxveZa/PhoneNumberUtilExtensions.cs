using System.Linq;
using PhoneNumbers;

namespace IxveZa
{
	/// <summary>
	/// Phone number helpers for search and validation.
	/// </summary>
	public static class PhoneNumberUtilExtensions
	{
		/// <summary>
		/// Numbers without a country code are read as in this region (see ClEmployee.IsoCountryCode).
		/// </summary>
		internal const string LocalRegion = "US";

		/// <summary>
		/// The region of a number given as digits that begin with its country calling code, e.g.
		/// "US" for "14155550123". Throws NumberParseException when the digits are no number.
		/// </summary>
		public static string GetIsoCountryCodeForNumber(this PhoneNumberUtil util, string digits)
		{
			return util.GetRegionCodeForNumber(util.Parse("+" + digits, null));
		}

		/// <summary>
		/// Whether the typed digits occur in the number, so a partly typed number finds it.
		/// </summary>
		public static bool IsMatchForSearchTerm(this PhoneNumberUtil util, string searchTerm, string number)
		{
			if (string.IsNullOrEmpty(searchTerm) || string.IsNullOrEmpty(number)) {
				return false;
			}
			var term = searchTerm.GetCleanPhoneNumber();
			return term.Length > 0 && number.GetCleanPhoneNumber().Contains(term);
		}

		/// <summary>
		/// Whether the text is a phone number that can be dialled in the local region.
		/// </summary>
		public static bool IsLocalNumber(this PhoneNumberUtil util, string text)
		{
			return !string.IsNullOrWhiteSpace(text) &&
				text.All(c => char.IsDigit(c) || " +-().".IndexOf(c) >= 0) &&
				util.IsPossibleNumber(text, LocalRegion);
		}
	}
}
