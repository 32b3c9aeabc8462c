namespace IxveZa
{
	/// <summary>
	/// A line from the system, payload {"t": text}; also every type this client does not know.
	/// </summary>
	public class SystemTextMessage : ConversationMessageBase
	{
		internal SystemTextMessage(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		public static bool IsType(ConversationMessageBase m)
		{
			return m is SystemTextMessage;
		}

		public override string GetText()
		{
			return GetPayloadString("t");
		}
	}
}
