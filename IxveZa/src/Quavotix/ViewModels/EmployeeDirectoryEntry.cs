using IxveZa;

namespace Quavotix.ViewModels
{
	public class EmployeeDirectoryEntry : PickerDirectoryEntry
	{
		public EmployeeDirectoryEntry(ClEmployee employee)
		{
			Employee = employee;
		}

		public ClEmployee Employee { get; private set; }

		public override DirectoryEntryType EntryType
		{
			get { return DirectoryEntryType.Employee; }
		}

		public override object Object
		{
			get { return Employee; }
		}

		protected override string Key
		{
			// The key is built from the employee's UniqueHash.
			get { return "e:" + Employee.UniqueHash(); }
		}

		public override bool IsMatch(string term)
		{
			return Employee.IsMatch(term);
		}
	}
}
