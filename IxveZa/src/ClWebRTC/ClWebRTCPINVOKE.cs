namespace ClWebRTC {

using System;
using System.Runtime.InteropServices;
using Native = ClWrap.WebRTC.ClWebRTCNative;

/// <summary>
/// Entry points of the native engine. Without the native library they forward to the device
/// stand-in (assembly WebRTC), whose objects are addressed by handle like native pointers.
/// Engine errors are held as a pending exception and rethrown by the wrapper that made the call.
/// </summary>
internal class ClWebRTCPINVOKE {

  /// <summary>
  /// The pending error is per thread. It must be rethrown on the thread that made the call, and no
  /// other thread ever sees it.
  /// </summary>
  public class SWIGPendingException {
    [ThreadStatic]
    private static Exception pendingException = null;

    public static bool Pending {
      get { return pendingException != null; }
    }

    public static void Set(Exception e) {
      // A second error before the first is retrieved keeps the first, chained as inner.
      pendingException = pendingException == null ? e : new ApplicationException(e.Message, pendingException);
    }

    /// <summary>
    /// Clears the slot so the same error is not thrown twice.
    /// </summary>
    public static Exception Retrieve() {
      Exception e = pendingException;
      pendingException = null;
      return e;
    }

    internal static void Rethrow() {
      if (Pending) throw Retrieve();
    }
  }

  /// <summary>
  /// Engine exceptions are stored here, not thrown, so they never unwind through native frames. The
  /// wrapper must call Rethrow afterwards; otherwise the error stays pending and surfaces on the
  /// next wrapper call on this thread.
  /// </summary>
  static void Guard(Action a) {
    try { a(); } catch (Exception e) { SWIGPendingException.Set(e); }
  }

  /// <summary>
  /// On error the caller gets the type's default: a zero pointer, 0, false or a null string.
  /// </summary>
  static T Guard<T>(Func<T> f) {
    try { return f(); } catch (Exception e) { SWIGPendingException.Set(e); return default(T); }
  }

  /// <summary>
  /// Constructors are not guarded, so their exceptions propagate directly to the caller.
  /// </summary>
  public static IntPtr new_ClIceServer() { return Native.new_ClIceServer(); }
  public static void delete_ClIceServer(HandleRef jarg1) { Guard(() => Native.delete_ClIceServer(jarg1.Handle)); }
  public static void ClIceServer_uri_set(HandleRef jarg1, string jarg2) { Guard(() => Native.ClIceServer_uri_set(jarg1.Handle, jarg2)); }
  /// <summary>
  /// A failed read returns null until the wrapper rethrows.
  /// </summary>
  public static string ClIceServer_uri_get(HandleRef jarg1) { return Guard(() => Native.ClIceServer_uri_get(jarg1.Handle)); }
  public static void ClIceServer_username_set(HandleRef jarg1, string jarg2) { Guard(() => Native.ClIceServer_username_set(jarg1.Handle, jarg2)); }
  public static string ClIceServer_username_get(HandleRef jarg1) { return Guard(() => Native.ClIceServer_username_get(jarg1.Handle)); }
  public static void ClIceServer_password_set(HandleRef jarg1, string jarg2) { Guard(() => Native.ClIceServer_password_set(jarg1.Handle, jarg2)); }
  public static string ClIceServer_password_get(HandleRef jarg1) { return Guard(() => Native.ClIceServer_password_get(jarg1.Handle)); }

  public static IntPtr new_ClStringVector() { return Native.new_ClStringVector(); }
  public static void delete_ClStringVector(HandleRef jarg1) { Guard(() => Native.delete_ClStringVector(jarg1.Handle)); }
  public static void ClStringVector_Add(HandleRef jarg1, string jarg2) { Guard(() => Native.ClStringVector_Add(jarg1.Handle, jarg2)); }
  /// <summary>
  /// A failed size reads as 0, so enumeration ends at once.
  /// </summary>
  public static int ClStringVector_size(HandleRef jarg1) { return Guard(() => Native.ClStringVector_size(jarg1.Handle)); }
  public static string ClStringVector_getitem(HandleRef jarg1, int jarg2) { return Guard(() => Native.ClStringVector_getitem(jarg1.Handle, jarg2)); }

  public static IntPtr new_ClIceServerVector() { return Native.new_ClIceServerVector(); }
  public static void delete_ClIceServerVector(HandleRef jarg1) { Guard(() => Native.delete_ClIceServerVector(jarg1.Handle)); }
  public static void ClIceServerVector_Add(HandleRef jarg1, HandleRef jarg2) { Guard(() => Native.ClIceServerVector_Add(jarg1.Handle, jarg2.Handle)); }
  public static int ClIceServerVector_size(HandleRef jarg1) { return Guard(() => Native.ClIceServerVector_size(jarg1.Handle)); }

  // The binding's callback delegates are handed to the engine as its own callback shapes; enum
  // values cross as integers.
  public static IntPtr new_PeerConnectionObserverProxy(IntPtr obs, PeerConnection_OnSignalingChange signalingChange,
      PeerConnection_OnAddStream addStream, PeerConnection_OnRemoveStream removeStream,
      PeerConnection_OnDtmfToneChange dtmfToneChange, PeerConnection_OnIceCandidate iceCandidate,
      PeerConnection_OnIceComplete iceComplete, PeerConnection_OnError error,
      PeerConnection_OnRenegotiationNeeded renegotiationNeeded, PeerConnection_OnIceConnectionChange iceConnectionChange,
      PeerConnection_OnIceGatheringChange iceGatheringChange) {
    // The integer states are cast to the enums unchecked. A value outside an enum arrives as an
    // undefined member, not an error.
    return Native.new_PeerConnectionObserverProxy(obs,
      (o, s) => signalingChange(o, (ClSignalingState)s), o => addStream(o), o => removeStream(o),
      (o, t) => dtmfToneChange(o, t), (o, m, i, s) => iceCandidate(o, m, i, s), o => iceComplete(o), o => error(o),
      o => renegotiationNeeded(o), (o, s) => iceConnectionChange(o, (ClIceConnectionState)s),
      (o, s) => iceGatheringChange(o, (ClIceGatheringState)s));
  }

  public static IntPtr new_CreateSdpObserverProxy(IntPtr obs, CreateSdp_OnSuccess onSuccess, CreateSdp_OnFailure onFailure) {
    return Native.new_CreateSdpObserverProxy(obs, (o, t, s) => onSuccess(o, t, s), (o, e) => onFailure(o, e));
  }

  public static IntPtr new_SetSdpObserverProxy(IntPtr obs, SetSdp_OnSuccess onSuccess, SetSdp_OnFailure onFailure) {
    return Native.new_SetSdpObserverProxy(obs, o => onSuccess(o), (o, e) => onFailure(o, e));
  }

  public static IntPtr new_StatsObserverProxy(IntPtr obs, GetStats_OnComplete onComplete) {
    return Native.new_StatsObserverProxy(obs, (o, r) => onComplete(o, r));
  }

  /// <summary>
  /// One delete serves all four proxy kinds.
  /// </summary>
  public static void delete_ObserverProxy(HandleRef jarg1) { Guard(() => Native.delete_ObserverProxy(jarg1.Handle)); }

  public static IntPtr new_ClPeerConnectionFactory() { return Native.new_ClPeerConnectionFactory(); }
  public static void delete_ClPeerConnectionFactory(HandleRef jarg1) { Guard(() => Native.delete_ClPeerConnectionFactory(jarg1.Handle)); }
  public static IntPtr ClPeerConnectionFactory_CreatePeerConnection(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3, HandleRef jarg4, string jarg5) {
    return Guard(() => Native.ClPeerConnectionFactory_CreatePeerConnection(jarg1.Handle, jarg2.Handle, jarg3.Handle, jarg4.Handle, jarg5));
  }

  public static void delete_ClPeerConnection(HandleRef jarg1) { Guard(() => Native.delete_ClPeerConnection(jarg1.Handle)); }
  /// <summary>
  /// A false result is also what an engine error gives; only the pending exception tells the two
  /// apart.
  /// </summary>
  public static bool ClPeerConnection_AddStream(HandleRef jarg1) { return Guard(() => Native.ClPeerConnection_AddStream(jarg1.Handle)); }
  public static void ClPeerConnection_CreateOffer(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3) { Guard(() => Native.ClPeerConnection_CreateOffer(jarg1.Handle, jarg2.Handle, jarg3.Handle)); }
  public static void ClPeerConnection_CreateAnswer(HandleRef jarg1, HandleRef jarg2, HandleRef jarg3) { Guard(() => Native.ClPeerConnection_CreateAnswer(jarg1.Handle, jarg2.Handle, jarg3.Handle)); }
  public static void ClPeerConnection_SetLocalDescription(HandleRef jarg1, HandleRef jarg2, string jarg3, string jarg4) { Guard(() => Native.ClPeerConnection_SetLocalDescription(jarg1.Handle, jarg2.Handle, jarg3, jarg4)); }
  public static void ClPeerConnection_SetRemoteDescription(HandleRef jarg1, HandleRef jarg2, string jarg3, string jarg4) { Guard(() => Native.ClPeerConnection_SetRemoteDescription(jarg1.Handle, jarg2.Handle, jarg3, jarg4)); }
  public static bool ClPeerConnection_AddIceCandidate(HandleRef jarg1, string jarg2, int jarg3, string jarg4) { return Guard(() => Native.ClPeerConnection_AddIceCandidate(jarg1.Handle, jarg2, jarg3, jarg4)); }
  public static void ClPeerConnection_Mute(HandleRef jarg1, bool jarg2) { Guard(() => Native.ClPeerConnection_Mute(jarg1.Handle, jarg2)); }
  public static bool ClPeerConnection_GetStats(HandleRef jarg1, HandleRef jarg2) { return Guard(() => Native.ClPeerConnection_GetStats(jarg1.Handle, jarg2.Handle)); }
  public static void ClPeerConnection_Close(HandleRef jarg1) { Guard(() => Native.ClPeerConnection_Close(jarg1.Handle)); }
}

}
