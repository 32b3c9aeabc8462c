// Replacement of the MqttLib client library over MQTTnet: one topic filter to subscribe.
namespace MqttLib.Core
{
	public class Subscription
	{
		public Subscription(string topic, QoS qos)
		{
			Topic = topic;
			QualityOfService = qos;
		}

		public string Topic { get; private set; }
		public QoS QualityOfService { get; private set; }
	}
}
