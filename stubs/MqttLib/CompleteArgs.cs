// Replacement of the MqttLib client library over MQTTnet: a finished publish, subscribe or unsubscribe.
using System;

namespace MqttLib
{
	public class CompleteArgs : EventArgs
	{
		public CompleteArgs(int messageId)
		{
			MessageID = messageId;
		}

		public int MessageID { get; private set; }
	}
}
