namespace Quavotix.ViewModels
{
	/// <summary>
	/// Kind of a row in a directory, picker, conference or inbox list.
	/// </summary>
	public enum DirectoryEntryType
	{
		Employee,
		Group,
		Invite,
		SectionHeader,
		// empty-state placeholders
		GroupEmpty,
		JoinGroupEmpty,
		EmployeeEmpty,
		EmptyCoworker,
		EmptyContacts,
		EmptyFavorites,
		// tutorial rows
		TutorialInvite,
		TutorialContactsCreateRoom,
		TutorialCreateRoom,
		AddParticipantToCurrentCall,
		// inbox rows
		MyRoomEmtpy,
		NormalConversation,
		Call
	}
}
