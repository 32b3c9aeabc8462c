namespace IxveZa
{
	/// <summary>
	/// Same values as ConversationMessageOta_v1.Type; the order matters, see Notification_Render_Snapshot.
	/// </summary>
	public enum ConversationMessageType
	{
		User_Text = 1,
		User_Media = 2,
		User_Location = 3,
		System_Text = 10,
		Group_Created = 20,
		Group_Members_Added = 21,
		Group_Members_Removed = 22,
		Group_Renamed = 23,
		Conf_Start = 30,
		Conf_End = 31,
		Conf_Log = 32,
		Notification_Render_Snapshot = 100
	}
}
