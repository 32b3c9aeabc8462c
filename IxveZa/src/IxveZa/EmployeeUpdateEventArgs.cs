using System;
using System.Collections.Generic;

namespace IxveZa
{
	public class EmployeeUpdateEventArgs : EventArgs
	{
		/// <summary>
		/// The employees changed in this update.
		/// </summary>
		public List<ClEmployee> Employees { get; set; }
	}
}
