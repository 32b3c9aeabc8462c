/*
 * Reads the device's contacts through the ContentResolver passed to Init and merges three provider
 * queries into one list keyed by contact ID. Structured names are read first, and emails and phone
 * numbers then attach to those entries or create bare ones. Contacts with neither an email nor a
 * phone are dropped, the rest are sorted by first name, and the result is cached under a lock
 * after the first build that succeeds. The email pass also fills an address index.
 * OverlayContactsData uses that index to fill blank employee fields, and UploadDomainContacts
 * sends same-domain addresses to the directory service.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	public class ClAndroidDeviceContactService : IDeviceContactService {

		private const bool CACHE_RESULT = true;

		/// <summary>
		/// Null until a build succeeds, and reset to null when a build throws. While it is non-null
		/// it is the cache that GetDeviceContacts returns and that UpdateInvited changes in place.
		/// </summary>
		private List<ClDeviceContact> mDeviceContacts;
		/// <summary>
		/// Uses the default case-sensitive string comparer and is keyed by the address exactly as
		/// the provider returned it; when two contacts share an address, the one read last wins.
		/// </summary>
		private Dictionary<string, ClDeviceContact> mDeviceContactsByEmail;
			
		/// <summary>
		/// Set only by Init, and each of the three query methods calls Query on it, so Init must
		/// run before the first GetDeviceContacts.
		/// </summary>
		private ContentResolver mContentResolver = null;

		/// <summary>
		/// Makes the check-then-build in GetDeviceContacts atomic, so a caller on the upload task
		/// and one on the UI never build the list twice.
		/// </summary>
		private object syncObj = new object();

		public ClAndroidDeviceContactService ()
		{
		}

		public void Init(object context = null)
		{
			// The argument is cast rather than converted, so passing anything other than a
			// ContentResolver throws InvalidCastException.
			mContentResolver = (ContentResolver)context;
		}

		public IEnumerable<ClDeviceContact> GetDeviceContacts()
		{
			lock (syncObj) {

				// Return if we already have the results
				if (mDeviceContacts != null) {
					return mDeviceContacts;		
				}

				// Build dictionary keyed on contact ID to all contacts
				Dictionary<string, ClDeviceContact> allContactsDict = new Dictionary<string, ClDeviceContact>();

				// Created again on every build attempt and filled only by GetEmails as a side
				// effect of the email pass.
				mDeviceContactsByEmail = new Dictionary<string, ClDeviceContact>();

				try {
					// Order matters: names come first so that the email and phone passes find
					// named entries, and entries those passes create have no name.
					GetNames(allContactsDict);
				
					GetEmails(allContactsDict);
				
					GetPhones(allContactsDict);

					// Filter out contacts that have neither an email address nor a phone number
					var allContactsList = 

						from c in allContactsDict.Values
						// Has email or phone?
						where c.EmailAddress != null || c.PhoneNumber != null
						// Order by first name
						orderby c.FirstName
						select c;

					// Materialised once so that the cache does not re-run the query on each
					// enumeration.
					mDeviceContacts = allContactsList.ToList();
				}

				catch (Exception e) {
					// A failure in any pass leaves no cache, so this call returns null and the
					// next call tries the whole build again.
					mDeviceContacts = null;
				}
			}
			return mDeviceContacts;
		}

		public void UploadDomainContacts(ClEmployee selfEmployee)
		{
			ClTask.Run(() => {
				var domain = selfEmployee.EmailAddress.GetEmailDomain();
				// Runs on a background task and reads the contacts, reading them first if nobody has
				// yet. Only contacts with an e-mail address in the user's own domain are kept, and
				// the domain match ignores case.
				var filteredContacts = (GetDeviceContacts() ?? new List<ClDeviceContact>()).Where(c => c.EmailAddress != null && c.EmailAddress.GetEmailDomain().Equals(domain, StringComparison.OrdinalIgnoreCase)).ToList();
				// With no matching contacts, the directory service is never called.
				if (filteredContacts.Count == 0) {
					return;
				}
				// Name and phone fields are cleared on each converted employee, so only the
				// remaining fields leave the device.
				var uploadList = filteredContacts.Select(c => {
					var employee = c.ToEmployee();
					employee.FirstName = null;
					employee.LastName = null;
					employee.PhoneNumber = null;
					return employee;
				}).ToList();
				AppServices.DirectoryService.UploadAsync(uploadList);
			}).ContinueWith((t) => {});
		}

		private void GetNames(Dictionary<string, ClDeviceContact> contactsDict)
		{
			// The "?" placeholder is bound to the StructuredName item type, so only name rows of
			// the Data table come back.
			string selection = ContactsContract.Data.InterfaceConsts.Mimetype + " = ?";
			string[] selectionArgs = new String[] { ContactsContract.CommonDataKinds.StructuredName.ContentItemType };
			
			string[] projection = new String[] { ContactsContract.Data.InterfaceConsts.ContactId, 
				ContactsContract.CommonDataKinds.StructuredName.GivenName,
				ContactsContract.CommonDataKinds.StructuredName.FamilyName,
				ContactsContract.Data.InterfaceConsts.PhotoId};

			using (ICursor cursor = mContentResolver.Query(ContactsContract.Data.ContentUri,
					projection, 		// Columns to retrieve
					selection, 			// Filter on mime type
					selectionArgs, 		// Only names
					null))   			// Default sort order
			{

				// On an empty cursor IsAfterLast is already true after MoveToFirst, so the loop
				// body never runs.
				cursor.MoveToFirst();

				while (!cursor.IsAfterLast) {
					ClDeviceContact contact = new ClDeviceContact();
					// Column indexes follow the projection order: 0 is the contact ID, 1 the given
					// name, 2 the family name and 3 the photo ID.
					contact.ContactId = cursor.GetString(0);
					contact.FirstName = cursor.GetString(1);
					contact.LastName = cursor.GetString(2);

					string photoId = cursor.GetString(3);
					if (photoId != null) {
						Android.Net.Uri uri = ContentUris.WithAppendedId(ContactsContract.Contacts.ContentUri, long.Parse(contact.ContactId));
						uri = Android.Net.Uri.WithAppendedPath(uri, ContactsContract.Contacts.Photo.ContentDirectory);
						contact.Thumb = uri;
					}

					// A contact with several name rows keeps only the last one read.
					contactsDict [contact.ContactId] = contact;
					cursor.MoveToNext();
				}
				cursor.Close();
			}
		}

		private void GetEmails(Dictionary<string, ClDeviceContact> contactsDict)
		{
			// Find my domain name
			string domain = null;
			// The own domain is known only after the directory service has initialised; until then
			// AddEmail receives a null domain.
			if (AppServices.DirectoryService.CurrentState != DirectoryServiceState.Uninitialized) {
				domain = AppServices.DirectoryService.GetSelf().EmailAddress.GetEmailDomain();
			}
			string[] projection = new String[] {ContactsContract.CommonDataKinds.Email.InterfaceConsts.ContactId,
				ContactsContract.CommonDataKinds.Email.Address
			};
			using ( ICursor cursor = mContentResolver.Query(ContactsContract.CommonDataKinds.Email.ContentUri,
					projection, 		// Columns to retrieve
					null, 				// All rows
					null, 				// No selection args
					null))   			// Default sort order
			{
				cursor.MoveToFirst();

				while (!cursor.IsAfterLast) {
					string contactId = cursor.GetString(0);
					string email = cursor.GetString(1);
					if (!string.IsNullOrEmpty(email) && !string.IsNullOrEmpty(contactId)) {
						ClDeviceContact contact = null;
						if (!contactsDict.TryGetValue(contactId, out contact)) {
							// Emails whose contact had no name row get a new entry with no names
							// and no ContactId set.
							contactsDict[contactId] = contact = new ClDeviceContact();
						}
						contact.AddEmail(domain, email);
						// Indexes by the raw address; a later contact with the same address
						// replaces the earlier one.
						mDeviceContactsByEmail[email] = contact;
					}

					cursor.MoveToNext();
				}
				cursor.Close();
			}
		}

		private void GetPhones(Dictionary<string, ClDeviceContact> contactsDict)
		{
			string[] projection = new String[] {ContactsContract.CommonDataKinds.Phone.InterfaceConsts.ContactId,
				ContactsContract.CommonDataKinds.Phone.Number
			};
			using ( ICursor cursor = mContentResolver.Query(ContactsContract.CommonDataKinds.Phone.ContentUri,
					projection, 		// Columns to retrieve
					null, 				// All rows
					null, 				// No selection args
					null))   			// Default sort order
			{
				cursor.MoveToFirst();

				while (!cursor.IsAfterLast) {
					string contactId = cursor.GetString(0);
					string phoneNumber = cursor.GetString(1);
					if (!string.IsNullOrEmpty(phoneNumber) && !string.IsNullOrEmpty(contactId)) {
						ClDeviceContact contact = null;
						if (!contactsDict.TryGetValue(contactId, out contact)) {
							contactsDict[contactId] = contact = new ClDeviceContact();
						}
						// Called once for each phone row, so a contact with three numbers gets
						// three AddPhone calls.
						contact.AddPhone(phoneNumber);
					}

					cursor.MoveToNext();
				}
				cursor.Close();
			}
		}

		public void UpdateInvited (IEnumerable<string> emails)
		{
			// Before the first successful build there is no list to mark, and nothing is read from
			// the provider here.
			if (mDeviceContacts == null) {
				return;
			}

			foreach (var email in emails) {
				// Matching ignores case and scans the whole list once per address, so the cost is
				// addresses × contacts.
				var filteredContacts = mDeviceContacts.Where(e => !string.IsNullOrEmpty(e.EmailAddress) && e.EmailAddress.Equals(email, StringComparison.OrdinalIgnoreCase)).ToList();
				foreach (var contact in filteredContacts) {
					contact.Invited = true;
				}
			}
		}

		public IEnumerable<ClEmployee> OverlayContactsData(IEnumerable<ClEmployee> employees)
		{
			
			// Employees are changed in place and the same sequence is returned; ToList enumerates
			// it exactly once.
			if (mDeviceContactsByEmail != null) {
				employees.ToList().ForEach(employee => OverlayContactsData(employee));
			}
			return employees;
		}

		public ClEmployee OverlayContactsData(ClEmployee employee)
		{
			ClDeviceContact contact;
			// Unlike UpdateInvited, this lookup is case-sensitive because it goes through the
			// dictionary.
			if (mDeviceContactsByEmail != null && employee.EmailAddress != null && mDeviceContactsByEmail.TryGetValue(employee.EmailAddress, out contact)) {
				// Only empty fields are filled, so directory values always take precedence over
				// device values.
				if (string.IsNullOrEmpty(employee.FirstName)) { employee.FirstName = contact.FirstName; }
				if (string.IsNullOrEmpty(employee.LastName)) { employee.LastName = contact.LastName; }
				if (string.IsNullOrEmpty(employee.PhoneNumber)) { employee.PhoneNumber = contact.PhoneNumber; }
			}
			return employee;
		}
	}
}
