/*
 * Keeps one MQTT connection for instant messaging and routes incoming publishes to subscribers by
 * topic. The connection is attempted only when the network is available, the app may run in the
 * background, the user is logged in and the directory service is initialised. State-change events
 * from those four sources queue connection checks, and leaving the logged-in state disconnects and
 * unhooks the instance. Connect, Disconnect, EnsureConnection and Send are queued on a task
 * factory limited to one task, and mMqttSync guards the client and the topic table shared with
 * Subscribe, Unsubscribe and incoming messages. Failed connects retry on a timer with doubling
 * delays; a drop while online reconnects at once, and every stored topic is subscribed again after
 * each connect.
 */
using MqttLib;
using MqttLib.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Security.Cryptography;

namespace IxveZa
{
	public class InstantMessagingService : ClServiceBase<InstantMessagingServiceState>, IInstantMessagingService
	{
		/// <summary>
		/// One per subscribed topic. It holds the endpoint and its callbacks through weak wrappers,
		/// so a subscriber can be collected without unsubscribing.
		/// </summary>
		private class TopicHandler
		{
			private EventHandler<InstantMessagingEventArgs> mCallback;

			internal TopicHandler(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback)
			{
				Endpoint = endpoint;
				Callback += callback;
			}

			public event EventHandler<InstantMessagingEventArgs> Callback 
			{
				// Each callback is wrapped by WeakEventHandler.Create, which also receives a
				// delegate that removes that wrapper from mCallback.
				add { mCallback += WeakEventHandler<InstantMessagingEventArgs>.Create(value, h => mCallback -= h); }
				// Removal has to locate the wrapper that corresponds to the given callback,
				// because mCallback holds wrappers, not the callbacks themselves.
				remove { mCallback -= WeakEventHandler<InstantMessagingEventArgs>.EventFindWeakHandler(mCallback, value); }
			}

			public IInstantMessagingEndpoint Endpoint { get; private set; }
			/// <summary>
			/// True once every callback has been removed; Unsubscribe uses this to drop the topic.
			/// </summary>
			public bool IsZombie { get { return mCallback == null; } }

			public void InvokeCallback(object sender, InstantMessagingEventArgs e)
			{
				if (mCallback != null) {
					mCallback(sender, e);
				}
			}
		}

		private const int MqttKeepAliveInterval = 600;
		/// <summary>
		/// The retry delays are milliseconds for System.Timers.Timer: 1000, 2000, 4000 … 256000,
		/// and then 300000 for every later attempt.
		/// </summary>
		private const int MqttConnectRetryInitialPeriod = 1000;
		private const int MqttConnectRetryMaxPeriod = 300000;
		private const int MqttConnectRetryBackoffFactor = 2;

		private IMqtt mMqttClient;

		private IAuthenticationService mAuthService;
		private IDirectoryService mDirService;

		private Timer mConnectRetryTimer;
		/// <summary>
		/// Built with a limit of 1 in the constructor.
		/// </summary>
		private LimitedConcurrencyTaskFactory mTaskFactory;

		/// <summary>
		/// Keyed by endpoint topic and read or written only under mMqttSync, apart from
		/// ResubscribeTopics.
		/// </summary>
		private readonly Dictionary<string, TopicHandler> mTopicHandlers = new Dictionary<string, TopicHandler>();
		private readonly object mMqttSync = new object();

		public InstantMessagingService(IAuthenticationService authService, IDirectoryService dirService)
		{
			CurrentState = InstantMessagingServiceState.Offline;

			mAuthService = authService;
			mDirService = dirService;

			// Handlers are registered only here; Deinit removes all four.
			AppServices.AppStateService.StateChange += HandleAppServiceStateChange;
			PlatformStuff.Network.StateChange += HandleNetworkStateChange;
			mAuthService.StateChange += HandleAuthServiceStateChange;
			mDirService.StateChange += HandleDirServiceStateChange;

			mTaskFactory = new LimitedConcurrencyTaskFactory(1);

			// If the dependencies are not yet met, this first attempt simply returns and a later
			// state-change event tries again.
			ConnectAsync();
		}

		/// <summary>
		/// Handlers are registered only in the constructor, so after this the instance no longer
		/// reacts to any state change.
		/// </summary>
		private void Deinit()
		{
			AppServices.AppStateService.StateChange -= HandleAppServiceStateChange;
			PlatformStuff.Network.StateChange -= HandleNetworkStateChange;
			mAuthService.StateChange -= HandleAuthServiceStateChange;
			mDirService.StateChange -= HandleDirServiceStateChange;
			// A pending retry would connect this signed-out service again, under the same client
			// ID as the next sign-in's service.
			if (mConnectRetryTimer != null) {
				mConnectRetryTimer.Dispose();
				mConnectRetryTimer = null;
			}
		}

		private bool CheckDependencies()
		{
			// All four conditions must hold; if any one fails, no client is created and no retry
			// is scheduled.
			bool canConnect = (
				PlatformStuff.Network.CurrentState == NetworkState.Available &&

				// Unlike the Push Handler and Gcm, we don't check AppState.RunMode because we don't want the background->foreground transition to take time.
				// We don't check AppState.IsRestricted either to enable logging in. AppState.RunMode == AppRunMode.Restricted indicates the app without ever having logged in.
                // We are not in the logged-in state if we remain in restricted mode after an app upgrade and a user doesn't open a notification
				AppServices.AppStateService.CanRun(AppRunMode.Background) &&

				mAuthService.CurrentState == AuthenticationServiceState.LoggedIn &&

				// Need directory service for MQTT client ID as well as for subscribing to presence topic (which we use LWT for)
				mDirService.CurrentState != DirectoryServiceState.Uninitialized
			);

			return canConnect;
		}

		private void HandleAppServiceStateChange(object sender, ClServiceStateChangeEventArgs<AppState> e)
		{
			// Run mode changed
			if (e.NewState.RunMode == AppRunMode.Foreground && !e.NewState.IsRestricted) {
				// Only a move to the foreground while unrestricted triggers a check; other
				// run-mode changes do nothing here.
				EnsureConnectionAsync();
			}
		}

		private void HandleAuthServiceStateChange(object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e)
		{
			if (e.NewState != AuthenticationServiceState.LoggedIn) {
				// Disconnect is queued and runs after Deinit has returned; because the user is no
				// longer logged in, its HandleConnectionLost fails CheckDependencies and schedules
				// no retry.
				DisconnectAsync();
				Deinit();
			} else {
				EnsureConnectionAsync();
			}
		}

		private void HandleDirServiceStateChange(object sender, ClServiceStateChangeEventArgs<DirectoryServiceState> e)
		{
			// Only leaving Uninitialized matters, because Connect needs GetSelf for the client ID
			// and the presence topic.
			if (e.OldState == DirectoryServiceState.Uninitialized) {
				EnsureConnectionAsync();
			}
		}

		private void HandleNetworkStateChange(object sender, ClServiceStateChangeEventArgs<NetworkState> e)
		{
			if (e.NewState == NetworkState.Available) {
				EnsureConnectionAsync();
			}
		}

		private void Connect()
		{
			try {
				lock (mMqttSync) {
					// An already connected client is kept, so repeated EnsureConnection calls do
					// not open a second link.
					if (mMqttClient != null && mMqttClient.IsConnected) {
						return;
					}

					if (!CheckDependencies()) {
						return;
					}

					var user = mAuthService.User;
					var self = mDirService.GetSelf();

					// Client ID must be 23 chars or less (per latest spec)
					string clientId = (self.CompanyId.ToString() +
										"-"	+ self.Id.ToString() +
										"-" + Platform.DeviceId);
					// A 30-character join keeps its first 23 characters; the company and employee
					// parts come first, so any cut falls on the device ID.
					if (clientId.Length > 23) {
						clientId = clientId.Substring(0, 23);
					}
					// The third and fourth arguments join user, company and employee IDs, and the
					// device ID with the persistent session token.
					mMqttClient = MqttClientFactory.CreateClient(ConnectionConsts.MQTTUri.OriginalString, clientId,
						user.Id.ToString() + "-" + self.CompanyId.ToString() + "-" + self.Id.ToString(),
						Platform.DeviceId + "|" + user.PersistentSessionToken, null);
					mMqttClient.KeepAliveInterval = MqttKeepAliveInterval;
					// Handlers are attached before Connect so that the Connected event of this
					// attempt is not missed.
					mMqttClient.Connected += HandleConnected;
					mMqttClient.ConnectionLost += HandleDisconnected;
					mMqttClient.PublishArrived += HandlePublishArrived;

					// Poor man's presence state
					var presenceEndpoint = new PresenceEndpoint(self.CompanyId, self.Id);
					// Serialised and handed to Connect with the own presence topic; the dependency
					// check notes that presence relies on LWT, and the update time is the minimum
					// DateTime.
					var myPresence = new PresenceDescriptor
					{
						EmployeeId = self.Id,
						State = PresenceState.Offline,
						Location = MainUILocation.Instance,
						UpdateTime = DateTime.MinValue
					};
					
					mMqttClient.Connect(presenceEndpoint.Topic, MqttLib.QoS.BestEfforts, JsonConvert.SerializeObject(myPresence), true, true);
				}
			} catch (Exception) {
				// Any failure is handled like a lost link: the state goes Offline and, if the
				// dependencies still hold, a retry is scheduled.
				HandleConnectionLost();
			}
		}

		private void ConnectAsync()
		{
			mTaskFactory.StartNew(() => Connect());
		}

		private void Disconnect()
		{
			lock (mMqttSync) {
				mMqttClient.Disconnect();
				// Offline before the lock is let go, so no subscribe or unsubscribe takes the dropped link for online.
				HandleConnectionLost();								// Calling 'Disconnect' won't generate a fake connection-lost event to us
			}
		}

		private void DisconnectAsync()
		{
			mTaskFactory.StartNew(() => Disconnect());
		}

		private void EnsureConnectionAsync()
		{
			mTaskFactory.StartNew(() => EnsureConnection());	// Need to push this to the thread pool because it may block
		}

		private void HandleConnectionLost()
		{
			// Read before the state is overwritten, so that a drop from Online can be told apart
			// from a failed attempt.
			var previousState = this.CurrentState;

			SetNewState(InstantMessagingServiceState.Offline);

			if (CheckDependencies()) {
				if (previousState == InstantMessagingServiceState.Online) {
					// Immediately reconnect if we were online
					ConnectAsync();
				} else {
					// The first failure creates a one-shot timer at 1000 ms; with AutoReset false
					// it fires once each time it is enabled.
					if (mConnectRetryTimer == null) {
						mConnectRetryTimer = new Timer(MqttConnectRetryInitialPeriod);
						mConnectRetryTimer.AutoReset = false;
						mConnectRetryTimer.Elapsed += (s2, e2) => ConnectAsync();
					} else {
						// Each further failure doubles the delay, up to the cap: 256000 becomes
						// 512000, which is then limited to 300000.
						var newInterval = mConnectRetryTimer.Interval * MqttConnectRetryBackoffFactor;
						if (newInterval > MqttConnectRetryMaxPeriod) {
							newInterval = MqttConnectRetryMaxPeriod;
						}
						mConnectRetryTimer.Interval = newInterval;
					}
					mConnectRetryTimer.Enabled = true;
				}
			}
		}

		private void ResubscribeTopics()
		{
			// Each connect creates a new client, so every stored topic is sent again in a single
			// Subscribe call.
			var topics = mTopicHandlers.Keys;
			if (topics.Count > 0) {
				var subscriptions = new List<Subscription>();
				foreach (var topic in topics) {
					subscriptions.Add(new Subscription(topic, MqttLib.QoS.BestEfforts));
				}
				mMqttClient.Subscribe(subscriptions.ToArray());
			}
		}

		private void HandleConnected(object sender, EventArgs e)
		{
			// Disposing the timer resets the backoff, so the next failure starts again at 1000 ms.
			if (mConnectRetryTimer != null) {
				mConnectRetryTimer.Dispose();
				mConnectRetryTimer = null;
			}

			ResubscribeTopics();
			// The state becomes Online only after resubscribing; until then Subscribe just stores
			// topics in the table.
			SetNewState(InstantMessagingServiceState.Online);
		}

		private void HandleDisconnected(object sender, EventArgs e)
		{
			HandleConnectionLost();
		}

		private bool HandlePublishArrived(object sender, PublishArrivedArgs e)
		{
			PublishReceived(e.Topic, e.Payload.TrimmedBuffer);
			return true;
		}

		private void PublishReceived(string topic, byte[] msg)
		{
			// Empty payloads are dropped before any lookup takes place.
			if (msg == null || msg.Length == 0) {
				return;
			}

			TopicHandler topicHandler = null;
			lock (mMqttSync) {
				// An exact topic is tried first, then each endpoint's MatchesTopic, and the first
				// match wins. For example, '/clem/client/3938579/conf/g/39326231' reaches the
				// '/clem/client/3938579/conf/g/#' handler.
				if (!mTopicHandlers.TryGetValue(topic, out topicHandler)) {
					foreach (var handler in mTopicHandlers.Values) {
						if (handler.Endpoint.MatchesTopic(topic)) {
							topicHandler = handler;
							break;
						}
					}
				}
			}

			if (topicHandler == null) {
				return;
			}

			var message = new InstantMessage();

			try {
				// A payload that fails to load is discarded silently, and no callback runs.
				message.LoadBytes(msg);
			}
			catch (Exception) {
				return;
			}

			// Invoked after the lock is released, so callbacks run without holding mMqttSync.
			topicHandler.InvokeCallback(this, new InstantMessagingEventArgs
			{
				Endpoint = topicHandler.Endpoint,
				Topic = topic,
				Message = message
			});
		}

		/// <summary>
		/// Runs on the caller's thread and may block: a connected client is asked to check its
		/// link, and otherwise a full Connect is made.
		/// </summary>
		public void EnsureConnection()
		{
			if (mMqttClient != null && mMqttClient.IsConnected) {
				mMqttClient.CheckConnection();
			} else {
				Connect();
			}
		}

		public void Send(IInstantMessagingEndpoint endpoint, IInstantMessage message, bool retain = false)
		{
			// Returns before publishing; message.ToBytes runs only when the queued task executes.
			mTaskFactory.StartNew(() => mMqttClient.Publish(endpoint.Topic, new MqttPayload(message.ToBytes(), 0), MqttLib.QoS.BestEfforts, retain));
		}

		public void Subscribe(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback)
		{
			Subscribe(new[] { endpoint }, callback);
		}

		public void Subscribe(IEnumerable<IInstantMessagingEndpoint> endpoints, EventHandler<InstantMessagingEventArgs> callback)
		{
			if (!endpoints.Any()) {				// Nothing subscribed -> No need to check connection because nothing to repeat'ze!
				return;
			}

			lock (mMqttSync) {
				var newTopics = new List<Subscription>();
				foreach (var endpoint in endpoints) {
					TopicHandler topicHandler = null;
					if (mTopicHandlers.TryGetValue(endpoint.Topic, out topicHandler)) {
						// A known topic only gains another callback and needs no new broker
						// subscription.
						topicHandler.Callback += callback;
					} else {
						mTopicHandlers[endpoint.Topic] = new TopicHandler(endpoint, callback);
						newTopics.Add(new Subscription(endpoint.Topic, MqttLib.QoS.BestEfforts));
					}
				}

				// While offline the topics are only stored, and ResubscribeTopics sends them after
				// the next connect.
				if (CurrentState == InstantMessagingServiceState.Online && newTopics.Count > 0) {
					mMqttClient.Subscribe(newTopics.ToArray());
				}
			}
		}

		public void Unsubscribe(IInstantMessagingEndpoint endpoint, EventHandler<InstantMessagingEventArgs> callback)
		{
			Unsubscribe(new[] { endpoint }, callback);
		}

		public void Unsubscribe(IEnumerable<IInstantMessagingEndpoint> endpoints, EventHandler<InstantMessagingEventArgs> callback)
		{
			lock (mMqttSync) {
				var expiredTopics = new List<string>();
				foreach (var endpoint in endpoints) {
					TopicHandler topicHandler = null;
					if (mTopicHandlers.TryGetValue(endpoint.Topic, out topicHandler)) {
						topicHandler.Callback -= callback;
						// A topic is dropped only when its last callback is gone; shared topics
						// stay subscribed.
						if (topicHandler.IsZombie) {
							mTopicHandlers.Remove(endpoint.Topic);
							expiredTopics.Add(endpoint.Topic);
						}
					}
				}
				// While offline the entries leave the table, so they are not resubscribed on the
				// next connect.
				if (CurrentState == InstantMessagingServiceState.Online && expiredTopics.Count > 0) {
					mMqttClient.Unsubscribe(expiredTopics.ToArray());
				}
			}
		}

		#region IIMService implementation

		/// <summary>
		/// The explicit interface event forwards to the base class StateChange, so both views share
		/// one set of subscribers.
		/// </summary>
		event EventHandler<ClServiceStateChangeEventArgs<InstantMessagingServiceState>> IServiceBase<InstantMessagingServiceState>.StateChange 
		{
			add { StateChange += value; }
			remove { StateChange -= value; }
		} 

		#endregion
	}
}

namespace IxveZa
{
	public interface IInstantMessagingService : IServiceBase<InstantMessagingServiceState>
	{
		void EnsureConnection();

		void Send(IInstantMessagingEndpoint endpoint, IInstantMessage message, bool retain = false);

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
		/// Used by PublishReceived for topics that have no exact entry in the handler table.
		/// </summary>
		bool MatchesTopic(string topic);
	}
}
