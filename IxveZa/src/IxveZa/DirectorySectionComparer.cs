using System;
using System.Collections.Generic;
using Quavotix.ViewModels;

namespace IxveZa
{
	/// <summary>
	/// Orders sections by sort key, then by title.
	/// </summary>
	public class DirectorySectionComparer : IComparer<DirectorySection>
	{
		public static readonly DirectorySectionComparer Instance = new DirectorySectionComparer();

		public int Compare(DirectorySection x, DirectorySection y)
		{
			// Neither section may be null. Titles tie-break by current culture ignoring case, so
			// the order can differ between locales.
			var result = x.SortKey.CompareTo(y.SortKey);
			return result != 0 ? result : string.Compare(x.Title, y.Title, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
