using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// A person on a conference's participant grid: in the call, or a member of the group who
	/// is not. Someone who dialled in from outside the directory has no employee record, so a
	/// placeholder is made from the participant's number.
	/// </summary>
	public class ConferenceParticipantEntry : EmployeeDirectoryEntry
	{
		public ConferenceParticipantEntry(ClEmployee employee, VoipConferenceParticipant participant = null)
			: base(employee)
		{
			Participant = participant;
		}

		/// <summary>
		/// Null for a member who is not in the call.
		/// </summary>
		public VoipConferenceParticipant Participant { get; private set; }

		public bool IsInCall
		{
			get { return Participant != null; }
		}
	}
}
