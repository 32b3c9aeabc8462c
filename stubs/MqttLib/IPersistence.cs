// Replacement of the MqttLib client library over MQTTnet: store of unacknowledged messages (none is kept).
namespace MqttLib
{
	public interface IPersistence
	{
	}
}
