// Replacement of the MqttLib client library over MQTTnet: quality-of-service levels.
namespace MqttLib
{
	public enum QoS : byte
	{
		BestEfforts = 0,
		AtLeastOnce = 1,
		OnceAndOnceOnly = 2
	}
}
