// Replacement of the MqttLib client library over MQTTnet: the client, handing each call on to an MQTTnet client.
using System;
using System.Buffers;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MqttLib.Core;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;

namespace MqttLib
{
	/// <summary>
	/// Speaks MQTT 3.1 ("MQIsdp") over plain TCP, as the library did. Events are raised in order
	/// from one dispatch chain, so a handler that blocks never stalls MQTTnet's receive loop.
	/// </summary>
	internal class MqttClient : IMqtt
	{
		private static readonly TimeSpan OperationTimeout = TimeSpan.FromSeconds(30);

		private readonly string mHost;
		private readonly int mPort;
		private readonly string mClientId;
		private readonly string mUsername;
		private readonly string mPassword;

		private readonly object mSync = new object();
		private readonly object mDispatchSync = new object();
		private IMqttClient mClient;
		private int mLostRaised;
		private int mMessageId;
		private Task mDispatchTail = Task.CompletedTask;

		public MqttClient(string connectionString, string clientId, string username, string password)
		{
			// "tcp://host:port;k=v" -> host and port
			var address = connectionString.Split(';')[0];
			var uri = new Uri(address.Contains("://") ? address : "tcp://" + address);
			mHost = uri.Host;
			mPort = uri.Port > 0 ? uri.Port : 1883;
			mClientId = clientId;
			mUsername = username;
			mPassword = password;
			KeepAliveInterval = 60;
		}

		public event EventHandler Connected;
		public event EventHandler ConnectionLost;
		public event Func<object, PublishArrivedArgs, bool> PublishArrived;

		public ushort KeepAliveInterval { get; set; }

		public bool IsConnected
		{
			get {
				var client = mClient;
				return client != null && client.IsConnected;
			}
		}

		#region Connection

		public void Connect(string willTopic, QoS willQoS, MqttPayload willMsg, bool willRetain, bool cleanStart)
		{
			lock (mSync) {
				if (IsConnected) {
					return;
				}
				DropClient();

				var builder = new MqttClientOptionsBuilder()
					.WithTcpServer(mHost, mPort)
					.WithClientId(mClientId)
					.WithProtocolVersion(MqttProtocolVersion.V310)
					.WithKeepAlivePeriod(TimeSpan.FromSeconds(KeepAliveInterval))
					.WithCleanSession(cleanStart)
					.WithTimeout(OperationTimeout);
				if (mUsername != null) {
					builder.WithCredentials(mUsername, mPassword);
				}
				if (willTopic != null) {
					builder.WithWillTopic(willTopic)
						.WithWillPayload(willMsg == null ? new byte[0] : willMsg.TrimmedBuffer)
						.WithWillQualityOfServiceLevel((MqttQualityOfServiceLevel)willQoS)
						.WithWillRetain(willRetain);
				}

				var client = new MQTTnet.MqttClientFactory().CreateMqttClient();
				client.ApplicationMessageReceivedAsync += e => {
					var msg = e.ApplicationMessage;
					var args = new PublishArrivedArgs(msg.Topic, new MqttPayload(msg.Payload.ToArray(), 0));
					Dispatch(() => RaisePublishArrived(args));
					return Task.CompletedTask;
				};
				client.DisconnectedAsync += e => {
					if (e.ClientWasConnected) {
						RaiseLost(client);
					}
					return Task.CompletedTask;
				};

				try {
					// MQTTnet 5 answers a refusal with its result code rather than an exception.
					var result = client.ConnectAsync(builder.Build()).GetAwaiter().GetResult();
					if (result.ResultCode != MqttClientConnectResultCode.Success) {
						throw new InvalidOperationException("MQTT connect refused: " + result.ResultCode);
					}
				} catch {
					client.Dispose();
					throw;
				}
				mClient = client;
				mLostRaised = 0;
			}

			var connected = Connected;
			if (connected != null) {
				connected(this, EventArgs.Empty);
			}
		}

		public void Disconnect()
		{
			lock (mSync) {
				var client = mClient;
				if (client == null) {
					return;
				}
				// A disconnect asked for is not a lost connection.
				mLostRaised = 1;
				try {
					client.DisconnectAsync().Wait(OperationTimeout);
				} catch (Exception) {
				}
				DropClient();
			}
		}

		public void CheckConnection()
		{
			var client = mClient;
			if (client == null) {
				return;
			}
			try {
				using (var cts = new CancellationTokenSource(OperationTimeout)) {
					client.PingAsync(cts.Token).GetAwaiter().GetResult();
				}
			} catch (Exception) {
				RaiseLost(client);
				lock (mSync) {
					if (mClient == client) {
						DropClient();
					}
				}
			}
		}

		private void DropClient()
		{
			var client = mClient;
			mClient = null;
			if (client != null) {
				client.Dispose();
			}
		}

		private void RaiseLost(IMqttClient client)
		{
			if (client != mClient || Interlocked.Exchange(ref mLostRaised, 1) != 0) {
				return;
			}
			Dispatch(() => {
				var lost = ConnectionLost;
				if (lost != null) {
					lost(this, EventArgs.Empty);
				}
			});
		}

		#endregion

		#region Publish, subscribe

		public int Publish(string topic, MqttPayload payload, QoS qos, bool retained)
		{
			var msg = new MqttApplicationMessageBuilder()
				.WithTopic(topic)
				.WithPayload(payload == null ? new byte[0] : payload.TrimmedBuffer)
				.WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos)
				.WithRetainFlag(retained)
				.Build();
			GetClient().PublishAsync(msg).GetAwaiter().GetResult();
			return NextMessageId();
		}

		public int Subscribe(Subscription[] subscriptions)
		{
			var builder = new MqttClientSubscribeOptionsBuilder();
			foreach (var subscription in subscriptions) {
				builder.WithTopicFilter(subscription.Topic, (MqttQualityOfServiceLevel)subscription.QualityOfService);
			}
			GetClient().SubscribeAsync(builder.Build()).GetAwaiter().GetResult();
			return NextMessageId();
		}

		public int Unsubscribe(string[] topics)
		{
			var builder = new MqttClientUnsubscribeOptionsBuilder();
			foreach (var topic in topics) {
				builder.WithTopicFilter(topic);
			}
			GetClient().UnsubscribeAsync(builder.Build()).GetAwaiter().GetResult();
			return NextMessageId();
		}

		private IMqttClient GetClient()
		{
			var client = mClient;
			if (client == null || !client.IsConnected) {
				throw new InvalidOperationException("MQTT client is not connected");
			}
			return client;
		}

		private int NextMessageId()
		{
			// The id is a local count cut to 16 bits, so the 65536th call gives 0 again. MQTTnet
			// picks the packet identifiers it actually sends on its own, so this number never
			// matches one.
			return Interlocked.Increment(ref mMessageId) & 0xffff;
		}

		#endregion

		private void RaisePublishArrived(PublishArrivedArgs args)
		{
			var arrived = PublishArrived;
			if (arrived != null) {
				foreach (Func<object, PublishArrivedArgs, bool> handler in arrived.GetInvocationList()) {
					if (handler(this, args)) {
						break;
					}
				}
			}
		}

		private void Dispatch(Action action)
		{
			lock (mDispatchSync) {
				// Handlers' exceptions are dropped, as the library's reader thread did.
				mDispatchTail = mDispatchTail.ContinueWith(t => {
					try {
						action();
					} catch (Exception) {
					}
				}, TaskScheduler.Default);
			}
		}
	}
}
