using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	/// <summary>
	/// Resolves an employee's favorite ids to employees. Changes go to the id list of a copy of the
	/// employee (Employee), which the caller saves.
	/// </summary>
	public class FavoriteEmployeesManager : IEnumerable<ClEmployee>
	{
		readonly IDirectoryService dirService;

		public FavoriteEmployeesManager(ClEmployee employee, IDirectoryService dirService)
		{
			this.dirService = dirService ?? AppServices.DirectoryService;
			Employee = employee.Copy();
			Employee.FavoriteEmployeeIds = new List<int>(employee.FavoriteEmployeeIds ?? new List<int>());
		}

		public ClEmployee Employee { get; private set; }

		public int Count
		{
			get { return this.Count<ClEmployee>(); }
		}

		public bool Contains(ClEmployee employee)
		{
			return employee != null && Employee.FavoriteEmployeeIds.Contains(employee.Id);
		}

		public void Add(ClEmployee employee)
		{
			if (!Contains(employee))
				Employee.FavoriteEmployeeIds.Add(employee.Id);
		}

		public bool Remove(ClEmployee employee)
		{
			return employee != null && Employee.FavoriteEmployeeIds.Remove(employee.Id);
		}

		/// <summary>
		/// Ids the directory no longer knows are skipped.
		/// </summary>
		public IEnumerator<ClEmployee> GetEnumerator()
		{
			return Employee.FavoriteEmployeeIds.Select(id => dirService.GetEmployeeById(id)).Where(e => e != null).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
