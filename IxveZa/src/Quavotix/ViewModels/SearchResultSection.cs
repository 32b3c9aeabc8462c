using System.Collections.Generic;

namespace Quavotix.ViewModels
{
	public class SearchResultSection : DirectorySection
	{
		public SearchResultSection(string title, List<DirectoryEntry> results)
			: base(title, DirectorySortKey.kDirectorySortKeySearchResults, null, "")
		{
			// Results keep the order they were given in, under a header that is always shown.
			Entries.AddRange(results);
			ShowHeader = true;
		}
	}
}
