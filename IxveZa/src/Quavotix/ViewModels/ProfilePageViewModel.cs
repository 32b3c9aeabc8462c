using System.Collections.Generic;
using System.Linq;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Turns an employee's profile into editable sections, and the edited sections back into an
	/// employee to save.
	/// </summary>
	public class ProfilePageViewModel
	{
		readonly ClEmployee mProfile;

		/// <summary>
		/// Fill appends entries, so the sections must come in empty, as CreateViewMyProfileSections
		/// makes them.
		/// </summary>
		public ProfilePageViewModel(ClEmployee profile, List<ProfilePageSection> sections)
		{
			mProfile = profile;
			Sections = sections;
			foreach (var section in sections)
			{
				Fill(section, profile);
			}
		}

		public List<ProfilePageSection> Sections { get; private set; }

		/// <summary>
		/// The sections of the user's own profile page, still empty.
		/// </summary>
		public static List<ProfilePageSection> CreateViewMyProfileSections()
		{
			return new List<ProfilePageSection>
			{
				new ProfilePageSection(ProfilePageSectionType.Name, "Name"),
				new ProfilePageSection(ProfilePageSectionType.Work, "Work"),
				new ProfilePageSection(ProfilePageSectionType.Status, "Status"),
				new ProfilePageSection(ProfilePageSectionType.Phone, "Phone", true),
				new ProfilePageSection(ProfilePageSectionType.Email, "Email", true),
				new ProfilePageSection(ProfilePageSectionType.Address, "Address", true),
				new ProfilePageSection(ProfilePageSectionType.Logout, "")
			};
		}

		/// <summary>
		/// A copy of the profile with the sections' values. Cleared fields are sent as empty
		/// strings so the backend clears them too.
		/// </summary>
		public ClEmployee GetEmployeeFromSectionEntries()
		{
			var employee = mProfile.Copy();
			// Without an Address section the result keeps the profile's address list. With one, it
			// is replaced below.
			employee.AddressList = mProfile.AddressList;
			foreach (var section in Sections)
			{
				// Only editable entries are read, so the fixed sign-in email entry never reaches
				// the employee.
				foreach (var entry in section.DataEntries.Where(e => e.Editable))
				{
					// Null becomes "" and whitespace is trimmed, so a cleared field is sent as ""
					// instead of being left out.
					var value = (entry.Value ?? "").Trim();
					// List entries carry other types, or null, and match no case here.
					switch (entry.Type)
					{
						case "first_name": employee.FirstName = value; break;
						case "last_name": employee.LastName = value; break;
						case "title": employee.Title = value; break;
						case "status": employee.Status = value; break;
					}
				}

				// List sections are rebuilt whole from their entries, so a deleted row drops out
				// of the saved list.
				switch (section.Type)
				{
					case ProfilePageSectionType.Phone: employee.PhoneNumberList = ToList(section); break;
					case ProfilePageSectionType.Email: employee.EmailList = ToList(section); break;
					case ProfilePageSectionType.Address: employee.AddressList = ToList(section); break;
				}
			}
			return employee;
		}

		public static ProfilePageSectionEntry CreateListEntry(ProfilePageSectionType sectionType, string label, string value, string type)
		{
			// Any section type other than Phone or Email is treated as an address.
			return new ProfilePageSectionEntry
			{
				Name = label,
				Value = value,
				Type = type,
				Placeholder = sectionType == ProfilePageSectionType.Phone ? "Phone number" : sectionType == ProfilePageSectionType.Email ? "Email address" : "Address",
				IsDeletable = true,
				IsLabelEditable = true,
				KeyboardType = sectionType == ProfilePageSectionType.Phone ? KeyboardType.Number : sectionType == ProfilePageSectionType.Email ? KeyboardType.Email : KeyboardType.Text,
				EntryLabelSuggestions = sectionType == ProfilePageSectionType.Phone ? new[] { "Mobile", "Work", "Home", "Other" } : new[] { "Work", "Home", "Other" }
			};
		}

		static void Fill(ProfilePageSection section, ClEmployee profile)
		{
			switch (section.Type)
			{
				case ProfilePageSectionType.Name:
					AddField(section, "First Name", profile.FirstName, "first_name");
					AddField(section, "Last Name", profile.LastName, "last_name");
					break;
				case ProfilePageSectionType.Work:
					AddField(section, "Title", profile.Title, "title");
					break;
				case ProfilePageSectionType.Status:
					AddField(section, "Status", profile.Status, "status");
					break;
				case ProfilePageSectionType.Phone:
					AddList(section, profile.PhoneNumberList);
					break;
				case ProfilePageSectionType.Email:
					// The sign-in address can't be changed here.
					section.AddEntry(new ProfilePageSectionEntry { Name = "Email", Value = profile.EmailAddress, Type = "email", Editable = false });
					AddList(section, profile.EmailList);
					break;
				case ProfilePageSectionType.Address:
					AddList(section, profile.AddressList);
					break;
			}
		}

		static void AddField(ProfilePageSection section, string label, string value, string field)
		{
			section.AddEntry(new ProfilePageSectionEntry { Name = label, Value = value, Placeholder = label, Type = field });
		}

		static void AddList(ProfilePageSection section, Dictionary<string, string>[] list)
		{
			// A null list adds no entries.
			foreach (var item in list ?? new Dictionary<string, string>[0])
			{
				string label, value, type;
				// A missing key leaves that label, value or type null.
				item.TryGetValue("label", out label);
				item.TryGetValue("value", out value);
				item.TryGetValue("type", out type);
				section.AddEntry(CreateListEntry(section.Type, label, value, type));
			}
		}

		/// <summary>
		/// The section's list entries that have a value, as label/value(/type) records.
		/// </summary>
		static Dictionary<string, string>[] ToList(ProfilePageSection section)
		{
			// IsDeletable picks the list rows and leaves out the fixed sign-in email. Rows with a
			// blank value are dropped on save.
			return section.DataEntries.Where(e => e.IsDeletable && !string.IsNullOrWhiteSpace(e.Value)).Select(e =>
			{
				// A null label is saved as "". The type key is written only when a type is set.
				var item = new Dictionary<string, string> { { "label", e.Name ?? "" }, { "value", e.Value.Trim() } };
				if (e.Type != null)
				{
					item["type"] = e.Type;
				}
				return item;
			}).ToArray();
		}
	}
}
