// Replacement of the MqttLib client library over MQTTnet: creates clients from a connection string.
namespace MqttLib
{
	public static class MqttClientFactory
	{
		/// <summary>
		/// connectionString is "tcp://host:port", optionally followed by ";key=value" pairs (ignored).
		/// </summary>
		public static IMqtt CreateClient(string connectionString, string clientId, string username = null, string password = null, IPersistence persistence = null)
		{
			return new MqttClient(connectionString, clientId, username, password);
		}
	}
}
