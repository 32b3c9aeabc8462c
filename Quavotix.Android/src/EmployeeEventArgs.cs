using System;
using IxveZa;

namespace Quavotix.Android
{
	/// <summary>
	/// The employee whose row button was pressed.
	/// </summary>
	public class EmployeeEventArgs : EventArgs
	{
		public ClEmployee Employee;

		public EmployeeEventArgs (ClEmployee employee)
		{
			Employee = employee;
		}
	}
}
