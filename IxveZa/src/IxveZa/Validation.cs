using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Globalization;
using PhoneNumbers; 

namespace IxveZa
{
    /// <summary>
    /// Validations class.
    /// Contains common static methods for validation
    /// </summary>
    public static class Validation
    {
        public static bool IsValidPin(string pinCode)
        {
            // Four or more digits and nothing else (the e-mailed login code has six), so "1234ab"
            // fails. A null pin makes Regex.IsMatch throw.
            return Regex.IsMatch(pinCode, "^\\d{4,}$");
        }

        /// <summary>
        /// Validates the area code
        /// </summary>
        /// <returns><c>true</c>, if valid area code was ised, <c>false</c> otherwise.</returns>
        /// <param name="areaCode">Area code.</param>
        public static bool IsValidAreaCode(int areaCode)
        {
            // Only the count of decimal digits is checked, so 100 through 999 pass. A negative
            // value such as -12 also passes, because the minus sign counts as a character.
            string str = areaCode.ToString();

            // length should be exactly 3
            if (str.Length != 3)
            {
                return false;
            }

            return true;
        }
    
        /// <summary>
        /// Validates the email
        /// </summary>
        /// <returns><c>true</c>, if valid email was ised, <c>false</c> otherwise.</returns>
        /// <param name="email">Email.</param>
        public static bool IsValidEmail(string email)
        {
			bool isValid = true;

            if (String.IsNullOrEmpty(email))
            {
                return false;
            }

            // Validating if the email contains blackListed substrings
            foreach (string substring in mBlacklistSubstrings)
            {
                if (email.Contains(substring))
                {
                    return false;
                }
            }


            // Regex validation for format
            try
            {
                // Converts the domain after the first "@" to its ASCII (punycode) form, so Unicode
                // domains can pass the ASCII-only pattern below. If the mapping fails, isValid is
                // cleared and the e-mail is rejected.
                email = Regex.Replace(email, @"(@)(.+)$", delegate(Match match)
                {
                    bool mappingValid = true;
                    string result =  DomainMapper(match, out mappingValid);
                    isValid &= mappingValid;
                    return result;
                }, RegexOptions.None);
            }
            catch
            {
                return false;
            }

			if (!isValid)
			{
				return false;
			}

            try
            {
                // The local part is either a quoted string or starts and ends with a letter or
                // digit, with no two dots in a row. The domain is either a bracketed IPv4-style
                // literal or dot-separated labels ending in a TLD of 2 to 17 characters.
                return Regex.IsMatch(email,
                       @"^(?("")(""[^""]+?""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                       @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$",
                        RegexOptions.IgnoreCase);
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Validates the password.
        /// </summary>
        /// <returns><c>true</c>, if valid password was ised, <c>false</c> otherwise.</returns>
        /// <param name="password">Password.</param>
        public static bool IsValidPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return false;
            }

            try
            {
                // Accepts 6 to 35 characters; for example "abcde" (5) fails and "abcdef" (6)
                // passes.
                return (password.Length > 5) && (password.Length < 36);
            }
            catch
            {
                return false;
            }
        }

        #region - Helper methods

        /// <summary>
        /// Domains the mapper.
        /// </summary>
        /// <returns>The mapper.</returns>
        /// <param name="match">Match.</param>
        /// <param name="isValid">If set to <c>true</c> is valid.</param>
        private static String DomainMapper(Match match, out bool isValid)
        {
			
            // Use IdnMapping class to convert Unicode domain names. 
			isValid = true;
			IdnMapping idn = new IdnMapping();
            // Group 1 is the "@" and group 2 is the rest of the address after it.
            string domainName = match.Groups[2].Value;
            try
            {
                // IdnMapping.GetAscii throws ArgumentException for names it cannot convert, such
                // as an empty label in "a..com".
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                isValid = false;
            }
            return match.Groups[1].Value + domainName;
        }

        /// <summary>
        /// Validates the phone number.
        /// </summary>
        /// <returns><c>true</c>, if valid phone number was ised, <c>false</c> otherwise.</returns>
        /// <param name="phoneNumber">Phone number.</param>
        /// <param name="checkLength">Check length.</param>
        public static bool IsValidPhoneNumber(string phoneNumber, bool checkLength = false)
        {
			// Results are cached by the raw input, so checkLength has no effect on the cache key.
			// The dictionary is static with no lock and no size limit, and a null number makes
			// ContainsKey throw.
			if (IsValidCache.ContainsKey (phoneNumber))
			{
				return IsValidCache [phoneNumber];
			}

			bool retVal = IsValidPhoneNumberImpl (phoneNumber, checkLength);
			IsValidCache [phoneNumber] = retVal;
			return retVal;
        }

        /// <summary>
        /// Validates the phone number.
        /// </summary>
        /// <returns><c>true</c>, if valid phone number was ised, <c>false</c> otherwise.</returns>
        /// <param name="phoneNumber">Phone number.</param>
        /// <param name="checkLength">Check length.</param>
        private static bool IsValidPhoneNumberImpl(string phoneNumber, bool checkLength = false)
		{
			if (string.IsNullOrEmpty(phoneNumber))
			{
				return false;
			}

            try
            {
				// remove the suffix if any
				String cleanNumber = phoneNumber.GetCleanPhoneNumber();

                // only digits are accepted
                Regex digitsOnlyRegex = new Regex("^\\d+$");
                if (!digitsOnlyRegex.IsMatch(cleanNumber))
                {
                    // return false if it has any non digit symbols
                    return false;
                }

				var validator = PhoneNumberUtil.GetInstance();
				// The region is found from the digits alone, with no default region, so the number
				// must begin with its country calling code. For example, "14155550123" is read
				// with the leading 1 as the country code.
				string isoCountryCode = validator.GetIsoCountryCodeForNumber(cleanNumber);

				var theNumber = validator.Parse(cleanNumber, isoCountryCode);
				return validator.IsValidNumber(theNumber);
            }
			catch (PhoneNumbers.NumberParseException) {
				return false;
			}

		}

        #endregion

        #region - Variables and Constants
        /// <summary>
        /// The m blacklist substrings.
        /// </summary>
        private static string[] mBlacklistSubstrings = {
            "imceaex-"
        };

		private static Dictionary<string, bool> IsValidCache = new Dictionary<string, bool> ();

        #endregion
    }
}
