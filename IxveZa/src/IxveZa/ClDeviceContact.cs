using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// A contact from the device's address book, used as an invite target. It has no directory id
	/// until it is uploaded.
	/// </summary>
	public class ClDeviceContact : ClEmployee
	{
		public ClDeviceContact()
		{
		}

		/// <summary>
		/// The address book's contact id (a number, as text).
		/// </summary>
		public string ContactId { get; set; }

		public Android.Net.Uri Thumb { get; set; }

		public bool Invited { get; set; }

		/// <summary>
		/// Keeps every address in Emails; an address in the user's own domain wins as the primary
		/// one. ownDomain is null until the directory has loaded.
		/// </summary>
		public void AddEmail(string ownDomain, string email)
		{
			if (Emails == null)
				Emails = new List<string>();
			if (!Emails.Contains(email))
				Emails.Add(email);

			bool isOwnDomain = ownDomain != null && string.Equals(email.GetEmailDomain(), ownDomain, System.StringComparison.OrdinalIgnoreCase);
			if (string.IsNullOrEmpty(EmailAddress) || (isOwnDomain && !string.Equals(EmailAddress.GetEmailDomain(), ownDomain, System.StringComparison.OrdinalIgnoreCase)))
				EmailAddress = email;
		}

		/// <summary>
		/// The first number becomes PhoneNumber; later ones go to PhoneNumberList.
		/// </summary>
		public void AddPhone(string number)
		{
			if (string.IsNullOrEmpty(PhoneNumber)) {
				PhoneNumber = number;
				return;
			}

			var list = new List<Dictionary<string, string>>(PhoneNumberList ?? new Dictionary<string, string>[0]);
			list.Add(new Dictionary<string, string> { { "label", "Phone" }, { "value", number } });
			PhoneNumberList = list.ToArray();
		}

		/// <summary>
		/// A plain employee copy, for uploading to the directory.
		/// </summary>
		public ClEmployee ToEmployee()
		{
			return Copy();
		}

		public string GetEmailAddressOrPhoneEmail()
		{
			return string.IsNullOrEmpty(EmailAddress) ? GetSmsOnlyEmail() : EmailAddress;
		}
	}
}
