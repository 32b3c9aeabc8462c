// Device stand-in for the native WebRTC engine behind the ClWebRTC binding: flat entry points over handles, no audio.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace ClWrap.WebRTC
{
	/// <summary>
	/// The surface the SWIG layer's ClWebRTCPINVOKE calls. Objects live in a handle table and are
	/// addressed by IntPtr, as native pointers would be; enum values cross as plain integers in
	/// the binding's order. Callbacks carry the observer pointer given at creation and run on one
	/// signalling thread, in the order the engine raises them.
	/// </summary>
	public static class ClWebRTCNative
	{
		internal class IceServer
		{
			public string Uri, Username, Password;
		}

		static readonly ConcurrentDictionary<long, object> sObjects = new ConcurrentDictionary<long, object> ();
		static long sNextHandle;

		static IntPtr Add (object o)
		{
			long id = Interlocked.Increment (ref sNextHandle);
			sObjects [id] = o;
			return new IntPtr (id);
		}

		internal static T Get<T> (IntPtr p) where T : class
		{
			object o;
			if (!sObjects.TryGetValue (p.ToInt64 (), out o) || !(o is T))
				throw new ArgumentException ("Invalid " + typeof(T).Name + " handle");
			return (T)o;
		}

		/// <summary>
		/// Deleting an unknown or already removed handle does nothing here. Freeing a native
		/// pointer twice is undefined.
		/// </summary>
		static void Delete (IntPtr p)
		{
			object o;
			sObjects.TryRemove (p.ToInt64 (), out o);
		}

		#region ice server
		public static IntPtr new_ClIceServer () { return Add (new IceServer ()); }
		public static void delete_ClIceServer (IntPtr p) { Delete (p); }
		public static void ClIceServer_uri_set (IntPtr p, string v) { Get<IceServer> (p).Uri = v; }
		public static string ClIceServer_uri_get (IntPtr p) { return Get<IceServer> (p).Uri; }
		public static void ClIceServer_username_set (IntPtr p, string v) { Get<IceServer> (p).Username = v; }
		public static string ClIceServer_username_get (IntPtr p) { return Get<IceServer> (p).Username; }
		public static void ClIceServer_password_set (IntPtr p, string v) { Get<IceServer> (p).Password = v; }
		public static string ClIceServer_password_get (IntPtr p) { return Get<IceServer> (p).Password; }
		#endregion

		#region vectors
		public static IntPtr new_ClStringVector () { return Add (new List<string> ()); }
		public static void delete_ClStringVector (IntPtr p) { Delete (p); }
		public static void ClStringVector_Add (IntPtr p, string v) { Get<List<string>> (p).Add (v); }
		public static int ClStringVector_size (IntPtr p) { return Get<List<string>> (p).Count; }
		public static string ClStringVector_getitem (IntPtr p, int i) { return Get<List<string>> (p) [i]; }

		public static IntPtr new_ClIceServerVector () { return Add (new List<IceServer> ()); }
		public static void delete_ClIceServerVector (IntPtr p) { Delete (p); }
		public static int ClIceServerVector_size (IntPtr p) { return Get<List<IceServer>> (p).Count; }

		/// <summary>
		/// Stores a copy, as std::vector does, so the server object may be freed afterwards.
		/// </summary>
		public static void ClIceServerVector_Add (IntPtr p, IntPtr server)
		{
			var s = Get<IceServer> (server);
			Get<List<IceServer>> (p).Add (new IceServer { Uri = s.Uri, Username = s.Username, Password = s.Password });
		}
		#endregion

		#region observer proxies
		public static IntPtr new_PeerConnectionObserverProxy (IntPtr obs,
			Action<IntPtr, int> signalingChange, Action<IntPtr> addStream, Action<IntPtr> removeStream,
			Action<IntPtr, string> dtmfToneChange, Action<IntPtr, string, int, string> iceCandidate,
			Action<IntPtr> iceComplete, Action<IntPtr> error, Action<IntPtr> renegotiationNeeded,
			Action<IntPtr, int> iceConnectionChange, Action<IntPtr, int> iceGatheringChange)
		{
			return Add (new Observer {
				Obs = obs, SignalingChange = signalingChange, AddStream = addStream, RemoveStream = removeStream,
				DtmfToneChange = dtmfToneChange, IceCandidate = iceCandidate, IceComplete = iceComplete, Error = error,
				RenegotiationNeeded = renegotiationNeeded, IceConnectionChange = iceConnectionChange,
				IceGatheringChange = iceGatheringChange
			});
		}

		public static IntPtr new_CreateSdpObserverProxy (IntPtr obs, Action<IntPtr, string, string> onSuccess, Action<IntPtr, string> onFailure)
		{
			return Add (new Observer { Obs = obs, CreateSuccess = onSuccess, Failure = onFailure });
		}

		public static IntPtr new_SetSdpObserverProxy (IntPtr obs, Action<IntPtr> onSuccess, Action<IntPtr, string> onFailure)
		{
			return Add (new Observer { Obs = obs, SetSuccess = onSuccess, Failure = onFailure });
		}

		public static IntPtr new_StatsObserverProxy (IntPtr obs, Action<IntPtr, string> onComplete)
		{
			return Add (new Observer { Obs = obs, StatsComplete = onComplete });
		}

		public static void delete_ObserverProxy (IntPtr p) { Delete (p); }
		#endregion

		#region factory
		public static IntPtr new_ClPeerConnectionFactory () { return Add (new object ()); }
		public static void delete_ClPeerConnectionFactory (IntPtr p) { Delete (p); }

		/// <summary>
		/// The constraints and the last string are accepted and ignored; the ICE servers are kept
		/// only for the record, since the stand-in gathers host candidates alone.
		/// </summary>
		public static IntPtr ClPeerConnectionFactory_CreatePeerConnection (IntPtr factory, IntPtr servers, IntPtr constraints, IntPtr observer, string d)
		{
			Get<object> (factory);
			var list = servers == IntPtr.Zero ? new List<IceServer> () : new List<IceServer> (Get<List<IceServer>> (servers));
			return Add (new PeerConnection (Get<Observer> (observer), list));
		}
		#endregion

		#region peer connection
		public static void delete_ClPeerConnection (IntPtr p) { Delete (p); }
		public static bool ClPeerConnection_AddStream (IntPtr p) { return Get<PeerConnection> (p).AddStream (); }
		public static void ClPeerConnection_CreateOffer (IntPtr p, IntPtr obs, IntPtr constraints) { Get<PeerConnection> (p).CreateSdp (Get<Observer> (obs), true); }
		public static void ClPeerConnection_CreateAnswer (IntPtr p, IntPtr obs, IntPtr constraints) { Get<PeerConnection> (p).CreateSdp (Get<Observer> (obs), false); }
		public static void ClPeerConnection_SetLocalDescription (IntPtr p, IntPtr obs, string type, string sdp) { Get<PeerConnection> (p).SetDescription (Get<Observer> (obs), true, type, sdp); }
		public static void ClPeerConnection_SetRemoteDescription (IntPtr p, IntPtr obs, string type, string sdp) { Get<PeerConnection> (p).SetDescription (Get<Observer> (obs), false, type, sdp); }
		public static bool ClPeerConnection_AddIceCandidate (IntPtr p, string mid, int label, string sdp) { return Get<PeerConnection> (p).AddIceCandidate (mid, label, sdp); }
		public static void ClPeerConnection_Mute (IntPtr p, bool mute) { Get<PeerConnection> (p).Mute (mute); }
		public static bool ClPeerConnection_GetStats (IntPtr p, IntPtr obs) { return Get<PeerConnection> (p).GetStats (Get<Observer> (obs)); }
		public static void ClPeerConnection_Close (IntPtr p) { Get<PeerConnection> (p).Close (); }
		#endregion
	}
}
