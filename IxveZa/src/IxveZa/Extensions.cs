using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using PhoneNumbers;

namespace IxveZa
{
	public static class Extensions
	{
		/// <summary>
		/// Only the dialable characters: digits, and the ';' or ',' that put a PIN after a number.
		/// "+1 (415) 555-0123" gives "14155550123".
		/// </summary>
		public static string GetCleanPhoneNumber (this string phoneNumber)
		{
			return new string ((phoneNumber ?? "").Where (c => char.IsDigit (c) || c == ';' || c == ',').ToArray ());
		}

		/// <summary>
		/// The number in international format: read with its country code first, else (no valid
		/// number that way) as a number of the local region; as it was given when neither parses.
		/// </summary>
		public static string GetPrettyPhoneNumber (this string phoneNumber)
		{
			var util = PhoneNumberUtil.GetInstance ();
			PhoneNumber number = null;
			try {
				number = util.Parse ("+" + phoneNumber.TrimStart ('+'), null);
			} catch (NumberParseException) {
			}
			try {
				if (number == null || !util.IsValidNumber (number)) {
					number = util.Parse (phoneNumber, PhoneNumberUtilExtensions.LocalRegion);
				}
				return util.Format (number, PhoneNumberFormat.INTERNATIONAL);
			} catch (NumberParseException) {
				return phoneNumber;
			}
		}

		public static string GetDialPhoneUrl (this string phoneNumber)
		{
			return "tel:" + phoneNumber.GetCleanPhoneNumber ();
		}

		/// <summary>
		/// What follows the '@', or "" when there is none.
		/// </summary>
		public static string GetEmailDomain (this string email)
		{
			var at = email.LastIndexOf ('@');
			return at < 0 ? "" : email.Substring (at + 1);
		}

		/// <summary>
		/// What precedes the '@', or the whole text when there is none.
		/// </summary>
		public static string GetEmailUser (this string email)
		{
			var at = email.LastIndexOf ('@');
			return at < 0 ? email : email.Substring (0, at);
		}

		/// <summary>
		/// The query parameters of a URL, unescaped.
		/// </summary>
		public static Dictionary<string, string> ParseURLParams (this string url)
		{
			var result = new Dictionary<string, string> ();
			var query = url.IndexOf ('?');
			if (query < 0)
				return result;
			foreach (var pair in url.Substring (query + 1).Split (new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)) {
				var parts = pair.Split (new[] { '=' }, 2);
				result [Uri.UnescapeDataString (parts [0])] = parts.Length > 1 ? Uri.UnescapeDataString (parts [1].Replace ('+', ' ')) : "";
			}
			return result;
		}

		public static string GetContent (this HttpWebResponse response)
		{
			using (var reader = new StreamReader (response.GetResponseStream ()))
				return reader.ReadToEnd ();
		}
	}
}
