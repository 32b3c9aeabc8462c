namespace IxveZa
{
	public enum TypeOfConferenceCall
	{
		OutboundCall,
		InboundCall,
		GroupCall
	}
}
