/*
 * Stands in for the messaging service. It reports Online from construction, and every connection,
 * send and subscription call does nothing. Callbacks passed to Subscribe are never invoked, and
 * nothing here raises StateChange.
 */
using System;
using System.Collections.Generic;

namespace IxveZa {
	public class MockMessagingService : IInstantMessagingService {
		public MockMessagingService ()
		{
			CurrentState = InstantMessagingServiceState.Online;
		}

		public event EventHandler<ClServiceStateChangeEventArgs<InstantMessagingServiceState>> StateChange;

		public void EnsureConnection () {
		}

		public void EnsureConnectionAsync () {
		}

		public void Send(IInstantMessagingEndpoint endpoint, IInstantMessage message, bool retain = false) {
		}

		public void Subscribe(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback) {
		}

		public void Unsubscribe(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback) {
		}

		/// <summary>
		/// The public setter changes the reported state without raising StateChange.
		/// </summary>
		public InstantMessagingServiceState CurrentState { get; set; }
		public void Subscribe(IEnumerable<IInstantMessagingEndpoint> endpoints, EventHandler<InstantMessagingEventArgs> callback) {
		}

		public void Unsubscribe(IEnumerable<IInstantMessagingEndpoint> endpoints, EventHandler<InstantMessagingEventArgs> callback) {
		}
	}

}
