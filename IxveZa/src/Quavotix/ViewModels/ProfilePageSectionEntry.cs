using System.Collections.Generic;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// One labelled value of a profile section.
	/// </summary>
	public class ProfilePageSectionEntry
	{
		public ProfilePageSectionEntry()
		{
			Editable = true;
			KeyboardType = KeyboardType.Text;
			EntryLabelSuggestions = new List<string>();
		}

		/// <summary>
		/// The section this entry belongs to; set when it is added.
		/// </summary>
		public ProfilePageSection Section { get; set; }

		/// <summary>
		/// The label.
		/// </summary>
		public string Name { get; set; }

		public string Value { get; set; }

		public string Placeholder { get; set; }

		/// <summary>
		/// The profile field the entry edits, such as "first_name", or the number type ("mobile")
		/// of a phone entry.
		/// </summary>
		public string Type { get; set; }

		public bool Editable { get; set; }

		public bool IsDeletable { get; set; }

		public bool IsLabelEditable { get; set; }

		public KeyboardType KeyboardType { get; set; }

		public IEnumerable<string> EntryLabelSuggestions { get; set; }

		public bool IsCurrentlyEditable
		{
			get { return Editable && Section != null && Section.EditMode == EditMode.Edit; }
		}
	}
}
