// Replacement of the MqttLib client library over MQTTnet: a message body.
using System;
using System.Text;

namespace MqttLib
{
	public class MqttPayload
	{
		private readonly byte[] mBuffer;
		private readonly int mOffset;

		public MqttPayload(byte[] payload, int offset)
		{
			mBuffer = payload ?? new byte[0];
			mOffset = offset;
		}

		public MqttPayload(string payload) : this(Encoding.UTF8.GetBytes(payload ?? ""), 0)
		{
		}

		/// <summary>
		/// The bytes from the offset on.
		/// </summary>
		public byte[] TrimmedBuffer
		{
			get {
				if (mOffset == 0) {
					return mBuffer;
				}
				var trimmed = new byte[Math.Max(0, mBuffer.Length - mOffset)];
				Array.Copy(mBuffer, mOffset, trimmed, 0, trimmed.Length);
				return trimmed;
			}
		}

		public static implicit operator MqttPayload(string payload)
		{
			return new MqttPayload(payload);
		}
	}
}
