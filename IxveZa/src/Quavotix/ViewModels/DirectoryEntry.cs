namespace Quavotix.ViewModels
{
	/// <summary>
	/// One row of a list model. Entries wrapping the same person or group are equal, so a
	/// separate copy of an entry still matches it.
	/// </summary>
	public abstract class DirectoryEntry
	{
		public abstract DirectoryEntryType EntryType { get; }

		/// <summary>
		/// The wrapped ClEmployee or ClGroup, if any.
		/// </summary>
		public virtual object Object
		{
			get { return null; }
		}

		/// <summary>
		/// Identifies the wrapped entity; null compares by reference.
		/// </summary>
		protected virtual string Key
		{
			get { return null; }
		}

		public bool Compare(DirectoryEntry other)
		{
			return Equals(other);
		}

		public override bool Equals(object obj)
		{
			var other = obj as DirectoryEntry;
			if (other == null)
			{
				return false;
			}
			return ReferenceEquals(this, other) || (Key != null && Key == other.Key);
		}

		public override int GetHashCode()
		{
			return Key == null ? base.GetHashCode() : Key.GetHashCode();
		}
	}
}
