namespace IxveZa
{
	/// <summary>
	/// Online while the MQTT link is up. Stopped, Unavailable and Unbound are for links that are
	/// shut down on purpose, refused by the broker, or dropped with their subscriptions.
	/// </summary>
	public enum InstantMessagingServiceState
	{
		Offline,
		Online,
		Stopped,
		Unavailable,
		Unbound
	}
}
