// Replacement of the MqttLib client library over MQTTnet: the client interface.
using System;
using MqttLib.Core;

namespace MqttLib
{
	public interface IMqtt
	{
		/// <summary>
		/// Raised once the broker has accepted Connect.
		/// </summary>
		event EventHandler Connected;
		/// <summary>
		/// Raised when the link drops without Disconnect being called.
		/// </summary>
		event EventHandler ConnectionLost;
		/// <summary>
		/// Handlers return whether they handled the message.
		/// </summary>
		event Func<object, PublishArrivedArgs, bool> PublishArrived;

		ushort KeepAliveInterval { get; set; }
		bool IsConnected { get; }

		/// <summary>
		/// Blocks until the broker answers; throws when it refuses or cannot be reached.
		/// </summary>
		void Connect(string willTopic, QoS willQoS, MqttPayload willMsg, bool willRetain, bool cleanStart);
		void Disconnect();
		/// <summary>
		/// Pings the broker; a link that does not answer is dropped and reported as lost.
		/// </summary>
		void CheckConnection();

		int Publish(string topic, MqttPayload payload, QoS qos, bool retained);
		int Subscribe(Subscription[] subscriptions);
		int Unsubscribe(string[] topics);
	}
}
