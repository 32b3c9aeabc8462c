/*
 * Declares what a conversation exposes to the rest of the app: its identity, dates, last message,
 * participants and messaging endpoints. The private and group variants each add the id of the peer
 * or group on the other side.
 */
using System.Collections.Generic;
using System;

namespace IxveZa
{
	/// <summary>
	/// Basic type for the conversation
	/// </summary>
	public interface IConversation
	{
		DateTime DateCreated { get; }
		DateTime DateHidden { get; set; }
		int CompanyId { get; }

		string Id { get; }
		ConversationType ConversationType { get; }
		string Name { get; set; }
		string KeyId { get; set; }
		ConversationMessageBase LastMessage { get; }

		ConversationReaderInfo ReaderInfo { get; set; }

		/// <summary>
		/// The directory service argument is optional and defaults to null.
		/// </summary>
		IEnumerable<ConversationParticipant> GetParticipants(IDirectoryService dirService = null);
		IInstantMessagingEndpoint GetEndPoint();
		IInstantMessagingEndpoint GetReadReceiptEndPoint();

		int NumUnreadMessages();
		/// <summary>
		/// Returns the banner text, and sets the external out flag alongside it.
		/// </summary>
		string GetBannerText(out bool external);
	} //interface IConversation

	public interface IPrivateConversation : IConversation
	{
		int PeerId { get; }
	} //interface IPrivateConversation

	public interface IGroupConversation : IConversation
	{
		int GroupId { get; }
	} //interface IGroupConversation

    public interface IConversationParticipant
    {
        int EmployeeId { get; }
    }
}
