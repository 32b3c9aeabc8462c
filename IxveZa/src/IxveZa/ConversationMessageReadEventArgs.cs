using System;

namespace IxveZa
{
	/// <summary>
	/// PreviousReadReceipt is null for the first receipt of that employee.
	/// </summary>
	public class ConversationMessageReadEventArgs : EventArgs
	{
		public ReadReceipt NewReadReceipt { get; set; }

		public ReadReceipt PreviousReadReceipt { get; set; }
	}
}
