namespace IxveZa
{
	/// <summary>
	/// A room event: created, members added or removed, renamed. The server's text, payload
	/// {"t": text}, is shown when there is one.
	/// </summary>
	public class SystemGroupMessage : ConversationMessageBase
	{
		internal SystemGroupMessage(ConversationMessageOta_v1 ota)
			: base(ota)
		{
		}

		public static bool IsType(ConversationMessageBase m)
		{
			return m is SystemGroupMessage;
		}

		public static bool IsCreateType(ConversationMessageBase m)
		{
			return IsType(m) && m.MessageType == ConversationMessageOta_v1.Type.Group_Created;
		}

		public override string GetText()
		{
			var text = GetPayloadString("t");
			if (text != null) {
				return text;
			}
			switch (MessageType) {
			case ConversationMessageOta_v1.Type.Group_Created:
				return "Room created";
			case ConversationMessageOta_v1.Type.Group_Members_Added:
				return "Members added";
			case ConversationMessageOta_v1.Type.Group_Members_Removed:
				return "Members removed";
			default:
				return "Room changed";
			}
		}
	}
}
