// Replacement of the MqttLib client library over MQTTnet: a finished publish, subscribe or unsubscribe (named by the app's CompleteDelegate).
using System;

namespace MqttLib
{
	public class CompleteArgs : EventArgs
	{
	}
}
