using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace IxveZa
{
	/// <summary>
	/// Finds out which ways reach the TURN server: a STUN binding request on UDP 3478 and a TCP
	/// connect on port 80. Calls read the result when they pick their ICE server; until a probe
	/// has answered, its status is Unknown.
	/// </summary>
	public class ConnectivityCheck
	{
		public enum ConnectivityStatus
		{
			Unknown,
			Open,
			Closed
		}

		private const int UdpPort = 3478;
		private const int TcpPort = 80;
		private const int Timeout_ms = 3000;

		private int mRunning;

		public ConnectivityStatus UdpStatus { get; private set; }
		public ConnectivityStatus TcpStatus { get; private set; }

		/// <summary>
		/// Probes off the calling thread; a run asked for while one is going is dropped.
		/// </summary>
		public void Run()
		{
			if (Interlocked.Exchange(ref mRunning, 1) == 1)
			{
				return;
			}
			ClTask.Run(() =>
			{
				try
				{
					string host = ConnectionConsts.TurnUri.Host;
					UdpStatus = ProbeUdp(host);
					TcpStatus = ProbeTcp(host);
				}
				finally
				{
					mRunning = 0;
				}
			});
		}

		private static ConnectivityStatus ProbeUdp(string host)
		{
			try
			{
				using (var udp = new UdpClient())
				{
					// STUN binding request: type 1, no attributes, the magic cookie and a random
					// transaction id, which the response must echo.
					var request = new byte[20];
					request[1] = 1;
					BitConverter.GetBytes(IPAddress.HostToNetworkOrder(0x2112A442)).CopyTo(request, 4);
					var transactionId = new byte[12];
					new Random().NextBytes(transactionId);
					transactionId.CopyTo(request, 8);
					udp.Connect(host, UdpPort);
					udp.Send(request, request.Length);
					var receive = udp.ReceiveAsync();
					if (receive.Wait(Timeout_ms))
					{
						var response = receive.Result.Buffer;
						if (response.Length >= 20 && response.Skip(8).Take(12).SequenceEqual(transactionId))
						{
							return ConnectivityStatus.Open;
						}
					}
				}
			}
			catch (Exception)
			{
				// Unreachable host or port.
			}
			return ConnectivityStatus.Closed;
		}

		private static ConnectivityStatus ProbeTcp(string host)
		{
			try
			{
				using (var tcp = new TcpClient())
				{
					if (tcp.ConnectAsync(host, TcpPort).Wait(Timeout_ms) && tcp.Connected)
					{
						return ConnectivityStatus.Open;
					}
				}
			}
			catch (Exception)
			{
			}
			return ConnectivityStatus.Closed;
		}
	}
}
