using System.Collections.Generic;

namespace IxveZa
{
	public static class IntEqualityComparer
	{
		/// <summary>
		/// The shared default int comparer, so keys compare by plain value.
		/// </summary>
		public static readonly IEqualityComparer<int> Instance = EqualityComparer<int>.Default;
	}
}
