using System;
using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// NewMessages holds only the messages added in this update.
	/// </summary>
	public class ConversationMessageEventArgs : EventArgs
	{
		public Conversation Conversation { get; set; }

		public List<ConversationMessageBase> NewMessages { get; set; }
	}
}
