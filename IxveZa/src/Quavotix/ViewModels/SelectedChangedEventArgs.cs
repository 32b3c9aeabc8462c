using System;

namespace Quavotix.ViewModels
{
	public class SelectedChangedEventArgs : EventArgs
	{
		public SelectedChangedEventArgs(bool added)
		{
			Added = added;
		}

		/// <summary>
		/// True when an entry was selected, false when one was unselected.
		/// </summary>
		public bool Added { get; private set; }
	}
}
