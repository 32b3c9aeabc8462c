/*
 * Turns each stats report passed to HandleReport into running per-call metrics, and Flush later
 * sends their summary from a background task. HandleReport parses the report list under a lock on
 * the instance. It feeds RTT and byte counters from the active candidate pair, and loss and jitter
 * from the per-direction ssrc entries, into Metric objects. It then grades the latest RTT and the
 * worse of the two losses into a quality level. Byte rates depend on state carried between
 * reports: the last pair timestamp and each direction's last byte count.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Segment.Model;

namespace IxveZa
{
	/// <summary>
	/// Network figures of one call, read from the engine's stats reports (legacy report list as
	/// JSON: the active candidate pair and one ssrc report per direction). Rates come from the
	/// difference to the previous report. Reported follows every report; NetworkQualityChanged
	/// only a change of the 0 (best) to 5 (worst) grade.
	/// </summary>
	public class VoipCallStats
	{
		/// <summary>
		/// The latest value plus the average and maximum over the call.
		/// </summary>
		public class Metric
		{
			private int mCount;
			private double mSum;

			public double InstantValue { get; private set; }
			/// <summary>
			/// Rounds only when read, over the unrounded sum, and gives 0 before the first Add.
			/// </summary>
			public double AverageValue { get { return mCount == 0 ? 0 : Math.Round(mSum / mCount, 1); } }
			public double MaxValue { get; private set; }

			internal void Add(double value)
			{
				InstantValue = Math.Round(value, 1);
				mSum += value;
				mCount++;
				// MaxValue starts at 0 and is compared with the rounded value, so negative values
				// never raise it.
				MaxValue = Math.Max(MaxValue, InstantValue);
			}
		}

		public class DirectionStats
		{
			public readonly Metric TransportBytesPerSec = new Metric();
			public readonly Metric LossPercent = new Metric();
			public readonly Metric JitterMsec = new Metric();

			/// <summary>
			/// Byte counter of the previous active-pair report, the base for the next rate.
			/// </summary>
			internal long LastBytes;
		}

		/// <summary>
		/// Timestamp of the previous active-pair report in milliseconds; 0 means no base has been
		/// set yet.
		/// </summary>
		private long mLastTimestamp;
		private int mNetworkQuality = -1;

		public VoipCallStats(string offerId)
		{
			OfferId = offerId;
			RttMsec = new Metric();
			Send = new DirectionStats();
			Recv = new DirectionStats();
		}

		#region events
		public event EventHandler<VoipCallStatsReportedEventArgs> Reported;
		public event EventHandler<VoipNetworkQualityChangedEventArgs> NetworkQualityChanged;
		#endregion

		#region properties
		public string OfferId { get; private set; }
		public Metric RttMsec { get; private set; }
		public string LocalAddress { get; private set; }
		public string RemoteAddress { get; private set; }
		public DirectionStats Send { get; private set; }
		public DirectionStats Recv { get; private set; }

		/// <summary>
		/// -1 until the first report.
		/// </summary>
		public int NetworkQuality { get { return mNetworkQuality; } }
		#endregion

		public void HandleReport(string report)
		{
			int quality;
			lock (this)
			{
				JArray reports;
				try
				{
					reports = JArray.Parse(report);
				}
				catch (JsonException)
				{
					// A report that doesn't parse is dropped without changing any state or raising
					// events.
					return;
				}

				foreach (JObject r in reports)
				{
					var values = r["values"] as JObject;
					if (values == null)
					{
						continue;
					}
					string type = (string)r["type"];
					string id = (string)r["id"] ?? "";
					long timestamp = (long?)r["timestamp"] ?? 0;

					if (type == "googCandidatePair" && (string)values["googActiveConnection"] == "true")
					{
						RttMsec.Add(Number(values, "googRtt"));
						LocalAddress = (string)values["googLocalAddress"];
						RemoteAddress = (string)values["googRemoteAddress"];
						// Example: timestamps 10000 then 12000 give secs = 2, and bytesSent 50000
						// then 90000 give 20000 bytes per second. mLastTimestamp is updated only
						// after both AddRate calls, because AddRate reads it to skip the first
						// report.
						double secs = (timestamp - mLastTimestamp) / 1000.0;
						AddRate(Send, (long)Number(values, "bytesSent"), secs);
						AddRate(Recv, (long)Number(values, "bytesReceived"), secs);
						mLastTimestamp = timestamp;
					}
					else if (type == "ssrc" && id.EndsWith("_send"))
					{
						// For the send side the loss and jitter are what the peer reported back.
						AddLoss(Send, Number(values, "packetsLost"), Number(values, "packetsSent"));
						Send.JitterMsec.Add(Number(values, "googJitterReceived"));
					}
					else if (type == "ssrc" && id.EndsWith("_recv"))
					{
						double lost = Number(values, "packetsLost");
						// The receive-side total is received plus lost, so 95 received and 5 lost
						// give 5 percent.
						AddLoss(Recv, lost, Number(values, "packetsReceived") + lost);
						Recv.JitterMsec.Add(Number(values, "googJitterReceived"));
					}
				}

				// Only the latest values are graded, so a single bad report can change the grade.
				quality = Grade(RttMsec.InstantValue, Math.Max(Send.LossPercent.InstantValue, Recv.LossPercent.InstantValue));
				if (quality == mNetworkQuality)
				{
					// -1 marks the grade as unchanged so the event below is skipped; the first
					// report always differs from the initial -1.
					quality = -1;
				}
				else
				{
					mNetworkQuality = quality;
				}
			}

			// Raised after the lock is released, and for every parsed report, even one with no
			// usable entries.
			Reported?.Invoke(this, new VoipCallStatsReportedEventArgs());
			if (quality >= 0)
			{
				NetworkQualityChanged?.Invoke(this, new VoipNetworkQualityChangedEventArgs(quality));
			}
		}

		/// <summary>
		/// Sends the call's summary to tracking and to the stats topic, tagged with the offer id.
		/// </summary>
		public void Flush()
		{
			Properties args;
			lock (this)
			{
				// The values are copied under the lock so that the background task sends one
				// consistent set.
				args = new Properties {
					{ "OfferId", OfferId },
					{ "Time", DateTime.UtcNow },
					{ "LocalAddress", LocalAddress },
					{ "RemoteAddress", RemoteAddress },
					{ "RttAvg", RttMsec.AverageValue },
					{ "RttMax", RttMsec.MaxValue },
					{ "SendBytesPerSecAvg", Send.TransportBytesPerSec.AverageValue },
					{ "SendLossAvg", Send.LossPercent.AverageValue },
					{ "SendJitterAvg", Send.JitterMsec.AverageValue },
					{ "RecvBytesPerSecAvg", Recv.TransportBytesPerSec.AverageValue },
					{ "RecvLossAvg", Recv.LossPercent.AverageValue },
					{ "RecvJitterAvg", Recv.JitterMsec.AverageValue }
				};
			}
			ClTask.Run(() =>
			{
				AppServices.TrackingService.Event("voip_stats", args);
				AppServices.InstantMessagingService.Send(new StatsEndpoint("voip_stats"), new InstantMessage() { Payload = JsonConvert.SerializeObject(AppServices.TrackingService.AddDefaultProperties(args)) }, false);
			});
		}

		private static double Number(JObject values, string key)
		{
			double d;
			// A missing or non-numeric value reads as 0; the invariant culture makes "0.5" parse
			// whatever the device locale.
			return double.TryParse((string)values[key], NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
		}

		private void AddRate(DirectionStats dir, long bytes, double secs)
		{
			// The first report only sets the base.
			if (mLastTimestamp != 0 && secs > 0)
			{
				// A counter that goes down gives a rate of 0, not a negative one.
				dir.TransportBytesPerSec.Add(Math.Max(0, bytes - dir.LastBytes) / secs);
			}
			dir.LastBytes = bytes;
		}

		private static void AddLoss(DirectionStats dir, double lost, double total)
		{
			dir.LossPercent.Add(total > 0 ? 100 * lost / total : 0);
		}

		private static int Grade(double rttMsec, double lossPercent)
		{
			double[] rtt = { 150, 250, 400, 600, 1000 };
			double[] loss = { 1, 2, 4, 7, 12 };
			for (int q = 0; q < rtt.Length; q++)
			{
				// Both limits must hold at the same step: RTT 200 and loss 1.5 fail step 0 (200 is
				// not below 150) and pass step 1 (below 250 and below 2), giving grade 1.
				if (rttMsec < rtt[q] && lossPercent < loss[q])
				{
					return q;
				}
			}
			// Reached only when RTT is at least 1000 or loss is at least 12.
			return 5;
		}
	}
}
