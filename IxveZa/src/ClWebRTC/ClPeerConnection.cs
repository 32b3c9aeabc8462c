namespace ClWebRTC {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native peer connection. The calls return at once; results come back through the
/// observer passed in, or the connection's own observer, on the engine's signalling thread.
/// </summary>
public class ClPeerConnection : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ClPeerConnection(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ClPeerConnection obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClPeerConnection() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClWebRTCPINVOKE.delete_ClPeerConnection(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Adds the local audio stream; an offer or answer created afterwards describes it.
  /// </summary>
  public bool AddStream() {
    bool ret = ClWebRTCPINVOKE.ClPeerConnection_AddStream(swigCPtr);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
    return ret;
  }

  public void CreateOffer(ClObserverProxy observer, ClStringVector constraints) {
    ClWebRTCPINVOKE.ClPeerConnection_CreateOffer(swigCPtr, ClObserverProxy.getCPtr(observer), ClStringVector.getCPtr(constraints));
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  public void CreateAnswer(ClObserverProxy observer, ClStringVector constraints) {
    ClWebRTCPINVOKE.ClPeerConnection_CreateAnswer(swigCPtr, ClObserverProxy.getCPtr(observer), ClStringVector.getCPtr(constraints));
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  /// <summary>
  /// The type is "offer" or "answer", in lower case.
  /// </summary>
  public void SetLocalDescription(ClObserverProxy observer, string type, string sdp) {
    ClWebRTCPINVOKE.ClPeerConnection_SetLocalDescription(swigCPtr, ClObserverProxy.getCPtr(observer), type, sdp);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  public void SetRemoteDescription(ClObserverProxy observer, string type, string sdp) {
    ClWebRTCPINVOKE.ClPeerConnection_SetRemoteDescription(swigCPtr, ClObserverProxy.getCPtr(observer), type, sdp);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  /// <summary>
  /// False when there is no remote description yet or the candidate cannot be read.
  /// </summary>
  public bool AddIceCandidate(string mid, int label, string sdp) {
    bool ret = ClWebRTCPINVOKE.ClPeerConnection_AddIceCandidate(swigCPtr, mid, label, sdp);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
    return ret;
  }

  public void Mute(bool mute) {
    ClWebRTCPINVOKE.ClPeerConnection_Mute(swigCPtr, mute);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  public bool GetStats(ClObserverProxy observer) {
    bool ret = ClWebRTCPINVOKE.ClPeerConnection_GetStats(swigCPtr, ClObserverProxy.getCPtr(observer));
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
    return ret;
  }

  public void Close() {
    ClWebRTCPINVOKE.ClPeerConnection_Close(swigCPtr);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

}

}
