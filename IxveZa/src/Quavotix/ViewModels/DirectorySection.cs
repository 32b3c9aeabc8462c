using System.Collections.Generic;
using System.Linq;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// A titled part of a list.
	/// </summary>
	public class DirectorySection
	{
		/// <param name="title">Header text.</param>
		/// <param name="sortKey">Where the section goes among the others.</param>
		/// <param name="index">The section's number when a list is split into several.</param>
		/// <param name="icon">Icon shown with the header (a glyph or a name).</param>
		public DirectorySection(string title, DirectorySortKey sortKey, string index, string icon)
		{
			Title = title;
			SortKey = sortKey;
			Index = index;
			Icon = icon;
			ShowHeader = !string.IsNullOrEmpty(title);
			Entries = new List<DirectoryEntry>();
		}

		public List<DirectoryEntry> Entries { get; private set; }

		public string Title { get; set; }

		public string Index { get; private set; }

		public string Icon { get; private set; }

		public bool ShowHeader { get; set; }

		public DirectorySortKey SortKey { get; private set; }

		/// <summary>
		/// Splits the entries into sections of at most n, keyed and indexed "1", "2", ...; only the
		/// first has the title. There is always a section "1", empty when there are no entries.
		/// </summary>
		public static Dictionary<string, DirectorySection> GenerateSections(IEnumerable<DirectoryEntry> entries, string title, int n)
		{
			var list = entries.ToList();
			var sections = new Dictionary<string, DirectorySection>();
			for (var i = 0; i == 0 || i < list.Count; i += n)
			{
				var index = (sections.Count + 1).ToString();
				var section = new DirectorySection(sections.Count == 0 ? title : "", DirectorySortKey.kDirectorySortKeyCompany, index, "");
				section.Entries.AddRange(list.Skip(i).Take(n));
				sections.Add(index, section);
			}
			return sections;
		}
	}
}
