using System;
using System.Collections.Generic;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Entries of a list model whose person changed (for example their presence).
	/// </summary>
	public class EntryUpdateEventArgs : EventArgs
	{
		public List<DirectoryEntry> Entries { get; set; }
	}
}
