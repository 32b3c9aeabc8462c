using System;
using System.Collections.Generic;
using System.Linq;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// The onboarding invite list: people with an address in the user's own domain who are not
	/// in Quavotix yet, from the address book and from the directory, plus addresses typed in.
	/// Every row starts selected.
	/// </summary>
	public class NuxManualInviteViewModel : ViewModelBase
	{
		readonly IDirectoryService mDirectoryService;
		readonly IDeviceContactService mDeviceContactService;

		public NuxManualInviteViewModel(IDirectoryService directoryService, IDeviceContactService deviceContactService)
			: base(false)
		{
			mDirectoryService = directoryService;
			mDeviceContactService = deviceContactService;
			Entries = new List<EmployeeDirectoryEntry>();
		}

		public List<EmployeeDirectoryEntry> Entries { get; private set; }

		/// <summary>
		/// Both are raised off the UI thread.
		/// </summary>
		public event EventHandler<EventArgs> ModelPopulated;
		public event EventHandler<EventArgs> PopulationError;

		public void StartPopulateModel()
		{
			ClTask.Run(() =>
			{
				var self = mDirectoryService.GetSelf();
				var domain = self.EmailAddress.GetEmailDomain();
				var contacts = mDeviceContactService.GetDeviceContacts();
				if (contacts == null)
				{
					throw new InvalidOperationException("The device contacts could not be read");
				}

				var coworkers = mDirectoryService.GetEmployees()
					.Where(e => e.Id != self.Id && !e.IsConfirmed && !e.IsQuavotixTeam() && (e.Flags & EmployeeFlags.Disabled) == 0)
					.Select(e => new EmployeeDirectoryEntry(e));
				var candidates = contacts
					.Where(c => mDirectoryService.GetEmployeeByEmail(c.EmailAddress) == null)
					.Select(c => (EmployeeDirectoryEntry)new InviteDirectoryEntry(c))
					.Concat(coworkers)
					.Where(e => IsInDomain(e.Employee.EmailAddress, domain))
					.GroupBy(e => e.Employee.EmailAddress.ToLowerInvariant())
					.Select(g => g.First())
					.OrderBy(e => e, DirectoryEntryComparer.Instance)
					.ToList();
				candidates.ForEach(e => e.Selected = true);
				Entries = candidates;
			}).ContinueWith(t =>
			{
				var handler = t.IsFaulted ? PopulationError : ModelPopulated;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			});
		}

		/// <summary>
		/// Adds a typed address at the top, selected; an address already listed is selected instead.
		/// </summary>
		public void InsertEntry(string email)
		{
			var existing = Entries.FirstOrDefault(e => string.Equals(e.Employee.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
			if (existing == null)
			{
				existing = new EmployeeDirectoryEntry(new ClEmployee() { EmailAddress = email });
				Entries.Insert(0, existing);
			}
			existing.Selected = true;
		}

		static bool IsInDomain(string email, string domain)
		{
			return !string.IsNullOrEmpty(email) && string.Equals(email.GetEmailDomain(), domain, StringComparison.OrdinalIgnoreCase);
		}
	}
}
