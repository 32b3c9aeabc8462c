namespace Quavotix.ViewModels
{
	/// <summary>
	/// A row that can be picked in a selection list.
	/// </summary>
	public abstract class PickerDirectoryEntry : DirectoryEntry
	{
		protected PickerDirectoryEntry()
		{
			Editable = true;
		}

		/// <summary>
		/// Rows that are not editable can't be selected or unselected.
		/// </summary>
		public bool Editable { get; set; }

		public bool Selected { get; set; }

		/// <summary>
		/// When false the row can only be picked alone.
		/// </summary>
		public virtual bool AllowsMultipleSelection
		{
			get { return true; }
		}

		public abstract bool IsMatch(string term);
	}
}
