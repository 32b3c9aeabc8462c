// Replacement of the MqttLib client library over MQTTnet: an arrived publish.
using System;

namespace MqttLib
{
	public class PublishArrivedArgs : EventArgs
	{
		public PublishArrivedArgs(string topic, MqttPayload payload, bool retained, QoS qos)
		{
			Topic = topic;
			Payload = payload;
			Retained = retained;
			QualityOfService = qos;
		}

		public string Topic { get; private set; }
		public MqttPayload Payload { get; private set; }
		public bool Retained { get; private set; }
		public QoS QualityOfService { get; private set; }
	}
}
