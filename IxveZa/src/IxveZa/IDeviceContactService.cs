/*
 * Reads device contacts, uploads domain contacts for an employee, records invited emails, and
 * overlays contact data onto one or many employees.
 */
using System.Collections.Generic;

namespace IxveZa
{
	public interface IDeviceContactService
	{
		void Init(object context = null);
		IEnumerable<ClDeviceContact> GetDeviceContacts();
		void UploadDomainContacts(ClEmployee selfEmployee);
		void UpdateInvited(IEnumerable<string> emails);
		ClEmployee OverlayContactsData(ClEmployee employee);
		IEnumerable<ClEmployee> OverlayContactsData(IEnumerable<ClEmployee> employees);
	}
}
