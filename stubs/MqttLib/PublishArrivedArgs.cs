// Replacement of the MqttLib client library over MQTTnet: an arrived publish.
using System;

namespace MqttLib
{
	public class PublishArrivedArgs : EventArgs
	{
		public PublishArrivedArgs(string topic, MqttPayload payload)
		{
			Topic = topic;
			Payload = payload;
		}

		public string Topic { get; private set; }
		public MqttPayload Payload { get; private set; }
	}
}
