// Device stand-in for the native WebRTC engine: a peer connection that trades SDP and ICE text and carries no audio.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ClWrap.WebRTC
{
	/// <summary>
	/// The callbacks of one native observer; which of them are set depends on its kind.
	/// </summary>
	internal class Observer
	{
		public IntPtr Obs;
		public Action<IntPtr, int> SignalingChange, IceConnectionChange, IceGatheringChange;
		public Action<IntPtr> AddStream, RemoveStream, IceComplete, Error, RenegotiationNeeded, SetSuccess;
		public Action<IntPtr, string> DtmfToneChange, Failure, StatsComplete;
		public Action<IntPtr, string, int, string> IceCandidate;
		public Action<IntPtr, string, string> CreateSuccess;
	}

	/// <summary>
	/// Offers and answers are plain audio SDP; the local host candidates are gathered once the
	/// local description is set, and ICE reports connected as soon as both descriptions are set.
	/// Every operation runs on the signalling thread, so no locks are needed and callbacks keep
	/// their order.
	/// </summary>
	internal class PeerConnection
	{
		// Values in the binding's enum order.
		const int SigStable = 0, SigHaveLocalOffer = 1, SigHaveRemoteOffer = 3, SigClosed = 5;
		const int IceNew = 0, IceChecking = 1, IceConnected = 2, IceClosed = 6;
		const int GatheringGathering = 1, GatheringComplete = 2;

		static readonly string[] sCodecs = {
			"111 opus/48000/2", "103 ISAC/16000", "104 ISAC/32000", "9 G722/8000", "0 PCMU/8000",
			"8 PCMA/8000", "106 CN/32000", "105 CN/16000", "13 CN/8000", "126 telephone-event/8000"
		};
		static readonly BlockingCollection<Action> sQueue = new BlockingCollection<Action> ();
		static readonly Random sRandom = new Random ();
		static int sNextPort = 50000;

		readonly Observer mObserver;
		readonly List<ClWebRTCNative.IceServer> mIceServers;
		readonly long mSessionId;
		readonly string mUfrag, mPwd, mLabel;
		readonly int mPort;
		readonly uint mSsrc;
		string mLocalType, mLocalSdp, mRemoteType, mRemoteSdp, mRemoteAddress;
		bool mHasStream, mClosed, mRemoteStream;
		int mIceState = IceNew;

		static PeerConnection ()
		{
			var t = new Thread (() => {
				foreach (var a in sQueue.GetConsumingEnumerable ()) {
					try {
						a ();
					} catch (Exception e) {
						Console.Error.WriteLine ("WebRTC stand-in: callback failed: " + e);
					}
				}
			});
			t.IsBackground = true;
			t.Name = "webrtc-signaling";
			t.Start ();
		}

		internal PeerConnection (Observer observer, List<ClWebRTCNative.IceServer> iceServers)
		{
			mObserver = observer;
			mIceServers = iceServers;
			lock (sRandom) {
				mSessionId = (long)(sRandom.NextDouble () * long.MaxValue);
				mSsrc = (uint)sRandom.Next ();
				mUfrag = Token (4);
				mPwd = Token (24);
				mLabel = Token (10);
			}
			mPort = Interlocked.Increment (ref sNextPort);
		}

		static void Post (Action a)
		{
			sQueue.Add (a);
		}

		static string Token (int n)
		{
			const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
			var sb = new StringBuilder ();
			for (int i = 0; i < n; i++)
				sb.Append (chars [sRandom.Next (chars.Length)]);
			return sb.ToString ();
		}

		public bool AddStream ()
		{
			Post (() => mHasStream = true);
			return !mClosed;
		}

		public void CreateSdp (Observer obs, bool offer)
		{
			Post (() => {
				if (mClosed)
					obs.Failure (obs.Obs, "PeerConnection is closed.");
				else if (!offer && mRemoteType != "offer")
					obs.Failure (obs.Obs, "CreateAnswer can't be called before SetRemoteDescription with an offer.");
				else
					obs.CreateSuccess (obs.Obs, offer ? "offer" : "answer", BuildSdp (offer));
			});
		}

		public void SetDescription (Observer obs, bool local, string type, string sdp)
		{
			Post (() => {
				type = (type ?? "").ToLowerInvariant ();
				if (mClosed) {
					obs.Failure (obs.Obs, "PeerConnection is closed.");
					return;
				}
				if ((type != "offer" && type != "answer") || sdp == null || !sdp.StartsWith ("v=0") || !sdp.Contains ("m=audio ")) {
					obs.Failure (obs.Obs, "Failed to parse SessionDescription.");
					return;
				}
				if (local) {
					bool first = mLocalSdp == null;
					mLocalType = type;
					mLocalSdp = sdp;
					Signaling (type == "offer" ? SigHaveLocalOffer : SigStable);
					obs.SetSuccess (obs.Obs);
					if (first)
						Gather ();
				} else {
					mRemoteType = type;
					mRemoteSdp = sdp;
					foreach (Match m in Regex.Matches (sdp, @"^a=(candidate:[^\r\n]*)", RegexOptions.Multiline))
						AddRemoteCandidate (m.Groups [1].Value);
					Signaling (type == "offer" ? SigHaveRemoteOffer : SigStable);
					// The remote stream is announced before success, as the native engine does.
					if (!mRemoteStream && !Regex.IsMatch (sdp, @"^a=(recvonly|inactive)", RegexOptions.Multiline)) {
						mRemoteStream = true;
						mObserver.AddStream (mObserver.Obs);
					}
					obs.SetSuccess (obs.Obs);
				}
				CheckConnected ();
			});
		}

		public bool AddIceCandidate (string mid, int label, string sdp)
		{
			// As natively, a candidate needs the remote description first.
			if (mClosed || mRemoteSdp == null || sdp == null || !sdp.Contains ("candidate:"))
				return false;
			Post (() => AddRemoteCandidate (sdp.Trim ()));
			return true;
		}

		/// <summary>
		/// No audio flows, so muting changes nothing here.
		/// </summary>
		public void Mute (bool mute)
		{
		}

		public bool GetStats (Observer obs)
		{
			if (mClosed)
				return false;
			Post (() => obs.StatsComplete (obs.Obs, BuildReport ()));
			return true;
		}

		public void Close ()
		{
			Post (() => {
				if (mClosed)
					return;
				mClosed = true;
				Signaling (SigClosed);
				IceConnection (IceClosed);
			});
		}

		void Signaling (int state)
		{
			mObserver.SignalingChange (mObserver.Obs, state);
		}

		void IceConnection (int state)
		{
			if (mIceState == state)
				return;
			mIceState = state;
			mObserver.IceConnectionChange (mObserver.Obs, state);
		}

		/// <summary>
		/// One UDP host candidate on loopback, plus the TCP one a native stack also reports.
		/// </summary>
		void Gather ()
		{
			mObserver.IceGatheringChange (mObserver.Obs, GatheringGathering);
			mObserver.IceCandidate (mObserver.Obs, "audio", 0, string.Format ("candidate:{0} 1 udp 2122260223 127.0.0.1 {1} typ host generation 0", mSsrc % 100000, mPort));
			mObserver.IceCandidate (mObserver.Obs, "audio", 0, string.Format ("candidate:{0} 1 tcp 1518280447 127.0.0.1 9 typ host tcptype active generation 0", mSsrc % 100000 + 1));
			mObserver.IceGatheringChange (mObserver.Obs, GatheringComplete);
			mObserver.IceComplete (mObserver.Obs);
		}

		void AddRemoteCandidate (string line)
		{
			// "candidate:1 1 udp 2122260223 127.0.0.1 50001 typ host ..."
			var f = line.StartsWith ("a=") ? line.Substring (2).Split (' ') : line.Split (' ');
			if (mRemoteAddress == null && f.Length > 5 && f [2].ToLowerInvariant () == "udp")
				mRemoteAddress = f [4] + ":" + f [5];
		}

		void CheckConnected ()
		{
			if (mIceState != IceNew || mLocalSdp == null || mRemoteSdp == null)
				return;
			IceConnection (IceChecking);
			IceConnection (IceConnected);
		}

		string BuildSdp (bool offer)
		{
			var payloads = sCodecs.Select (c => c.Split (' ') [0]).ToList ();
			if (!offer) {
				// The answer keeps the offered payloads it knows, in the offerer's order.
				var m = Regex.Match (mRemoteSdp, @"^m=audio \d+ [A-Z/]+ ([0-9 ]+)", RegexOptions.Multiline);
				var offered = m.Success ? m.Groups [1].Value.Trim ().Split (' ') : new string[0];
				payloads = offered.Where (payloads.Contains).ToList ();
			}
			var sb = new StringBuilder ();
			Action<string> l = s => sb.Append (s).Append ("\r\n");
			l ("v=0");
			l (string.Format ("o=- {0} 2 IN IP4 127.0.0.1", mSessionId));
			l ("s=-");
			l ("t=0 0");
			l ("a=group:BUNDLE audio");
			l ("a=msid-semantic: WMS " + mLabel);
			l ("m=audio 9 RTP/SAVPF " + string.Join (" ", payloads));
			l ("c=IN IP4 0.0.0.0");
			l ("a=rtcp:9 IN IP4 0.0.0.0");
			l ("a=ice-ufrag:" + mUfrag);
			l ("a=ice-pwd:" + mPwd);
			l ("a=fingerprint:sha-256 " + string.Join (":", BitConverter.GetBytes (mSessionId).Concat (BitConverter.GetBytes (mSsrc)).Select (b => b.ToString ("X2"))));
			l ("a=setup:" + (offer ? "actpass" : "active"));
			l ("a=mid:audio");
			l (mHasStream ? "a=sendrecv" : "a=recvonly");
			l ("a=rtcp-mux");
			foreach (var c in sCodecs.Where (c => payloads.Contains (c.Split (' ') [0]))) {
				l ("a=rtpmap:" + c);
				if (c.StartsWith ("111 "))
					l ("a=fmtp:111 minptime=10");
			}
			l ("a=maxptime:60");
			if (mHasStream) {
				l (string.Format ("a=ssrc:{0} cname:{1}", mSsrc, mUfrag + mLabel));
				l (string.Format ("a=ssrc:{0} msid:{1} {1}a0", mSsrc, mLabel));
			}
			return sb.ToString ();
		}

		/// <summary>
		/// Legacy-style stats as JSON: the active candidate pair and one send and one receive ssrc
		/// report. No audio flows, so no traffic, round trip, loss or jitter is reported.
		/// </summary>
		string BuildReport ()
		{
			long ts = (long)(DateTime.UtcNow - new DateTime (1970, 1, 1)).TotalMilliseconds;
			Func<string, string, string[], string> report = (type, id, values) => string.Format (
				"{{\"type\":\"{0}\",\"id\":\"{1}\",\"timestamp\":{2},\"values\":{{{3}}}}}", type, id, ts,
				string.Join (",", Enumerable.Range (0, values.Length / 2).Select (i => string.Format ("\"{0}\":\"{1}\"", values [2 * i], values [2 * i + 1]))));
			return "[" + string.Join (",",
				report ("googCandidatePair", "Conn-audio-1-0", new[] {
					"googActiveConnection", (mIceState == IceConnected).ToString ().ToLowerInvariant (),
					"googLocalAddress", "127.0.0.1:" + mPort, "googRemoteAddress", mRemoteAddress ?? "",
					"googTransportType", "udp" }),
				report ("ssrc", "ssrc_" + mSsrc + "_send", new[] { "ssrc", mSsrc.ToString (), "mediaType", "audio" }),
				report ("ssrc", "ssrc_" + (mSsrc ^ 1) + "_recv", new[] { "mediaType", "audio" })) + "]";
		}
	}
}
