using System;

namespace IxveZa
{
	/// <summary>
	/// Conversation is set only when a group was just created with its conversation.
	/// </summary>
	public class GroupUpdateEventArgs : EventArgs
	{
		public ClGroup Group { get; set; }

		public GroupConversation Conversation { get; set; }
	}
}
