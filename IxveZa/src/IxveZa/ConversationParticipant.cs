namespace IxveZa
{
	/// <summary>
	/// Only the employee id; equality is by reference.
	/// </summary>
	public class ConversationParticipant : IConversationParticipant
	{
		public ConversationParticipant(int employeeId)
		{
			EmployeeId = employeeId;
		}

		public int EmployeeId { get; private set; }
	}
}
