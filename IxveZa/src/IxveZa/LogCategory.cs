namespace IxveZa
{
	public enum LogCategory
	{
		Auth,
		Connection,
		Conv,
		InboxService,
		InboxSvc,
		MsgCache,
		Ui,
		UI,
		VoipService
	}
}
