using System;
using System.Collections.Generic;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Orders entries by the display name of the person or group they show, ignoring case.
	/// </summary>
	public class DirectoryEntryComparer : IComparer<DirectoryEntry>
	{
		public static readonly DirectoryEntryComparer Instance = new DirectoryEntryComparer();

		public int Compare(DirectoryEntry x, DirectoryEntry y)
		{
			return string.Compare(Name(x), Name(y), StringComparison.CurrentCultureIgnoreCase);
		}

		static string Name(DirectoryEntry entry)
		{
			var entity = entry == null ? null : entry.Object as ClEntity;
			return entity == null ? "" : entity.GetDisplayName();
		}
	}
}
