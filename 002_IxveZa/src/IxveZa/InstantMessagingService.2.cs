using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using MqttLib;

namespace IxveZa
{
	public interface IInstantMessagingService : IServiceBase<InstantMessagingServiceState>
	{
		void EnsureConnection();

		/// <summary>
		/// Retain asks the broker to keep this as the last message on the topic for later
		/// subscribers.
		/// </summary>
		void Send(IInstantMessagingEndpoint endpoint, IInstantMessage message, bool retain = false);

		/// <summary>
		/// The same callback must be passed to Unsubscribe to remove it.
		/// </summary>
		void Subscribe(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback);
		void Subscribe(IEnumerable<IInstantMessagingEndpoint> endpoints, EventHandler<InstantMessagingEventArgs> callback);
		
		void Unsubscribe(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback);
		void Unsubscribe(IEnumerable<IInstantMessagingEndpoint> endpoints, EventHandler<InstantMessagingEventArgs> callback);
	}

	public interface IInstantMessage
	{
		string Payload { get; set; }
	}

	public interface IInstantMessagingEndpoint
	{
		string Topic { get; }
		/// <summary>
		/// Used to route incoming messages, since one endpoint may match more than one topic.
		/// </summary>
		bool MatchesTopic(string topic);
	}
}
