using System;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// A room of the user's with its conversation, so rooms can be sorted by their latest message.
	/// </summary>
	public class ConversationGroupDirectoryEntry : GroupDirectoryEntry
	{
		public ConversationGroupDirectoryEntry(GroupConversation conversation, ClGroup group)
			: base(group)
		{
			Conversation = conversation;
		}

		public GroupConversation Conversation { get; private set; }

		public DateTime RecentMessageTime
		{
			get { return Conversation == null ? DateTime.MinValue : Conversation.GetLastItemDate(); }
		}
	}
}
