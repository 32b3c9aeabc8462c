using System.Collections.Generic;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// A titled group of profile entries. A section that takes more entries (CanAdd) lists an add
	/// row after its entries while it is edited.
	/// </summary>
	public class ProfilePageSection
	{
		readonly List<ProfilePageSectionEntry> mEntries = new List<ProfilePageSectionEntry>();
		readonly ProfilePageSectionAddEntry mAddEntry;

		public ProfilePageSection(ProfilePageSectionType type, string title, bool canAdd = false)
		{
			Type = type;
			Title = title;
			CanAdd = canAdd;
			EditMode = EditMode.Readonly;
			mAddEntry = new ProfilePageSectionAddEntry(this);
		}

		public ProfilePageSectionType Type { get; private set; }

		public string Title { get; private set; }

		public bool CanAdd { get; private set; }

		public EditMode EditMode { get; set; }

		/// <summary>
		/// A new list on every read: the entries, then the add row if there is one.
		/// </summary>
		public List<ProfilePageSectionEntry> Entries
		{
			get
			{
				var entries = new List<ProfilePageSectionEntry>(mEntries);
				if (CanAdd && EditMode == EditMode.Edit)
				{
					entries.Add(mAddEntry);
				}
				return entries;
			}
		}

		/// <summary>
		/// The entries holding data, without the add row.
		/// </summary>
		public IEnumerable<ProfilePageSectionEntry> DataEntries
		{
			get { return mEntries; }
		}

		public void AddEntry(ProfilePageSectionEntry entry)
		{
			entry.Section = this;
			mEntries.Add(entry);
		}

		public void RemoveEntry(ProfilePageSectionEntry entry)
		{
			mEntries.Remove(entry);
		}

		/// <summary>
		/// A blank entry of the kind this section lists.
		/// </summary>
		public ProfilePageSectionEntry CreateDefaultEntry()
		{
			return ProfilePageViewModel.CreateListEntry(Type, Type == ProfilePageSectionType.Phone ? "Mobile" : "Work", "",
				Type == ProfilePageSectionType.Phone ? "mobile" : null);
		}
	}
}
