using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// Actions flushed together.
	/// </summary>
	public class Batch
	{
		public Batch(List<BaseAction> actions)
		{
			Actions = actions;
		}

		public List<BaseAction> Actions { get; private set; }
	}
}
