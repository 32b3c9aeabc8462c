namespace ClWebRTC {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Creates peer connections; one factory serves every call.
/// </summary>
public class ClPeerConnectionFactory : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ClPeerConnectionFactory(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ClPeerConnectionFactory obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClPeerConnectionFactory() {
    Dispose();
  }

  /// <summary>
  /// Repeat calls do nothing. The native factory is deleted only while this wrapper owns it.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClWebRTCPINVOKE.delete_ClPeerConnectionFactory(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public ClPeerConnectionFactory() : this(ClWebRTCPINVOKE.new_ClPeerConnectionFactory(), true) {
  }

  /// <summary>
  /// The observer receives the connection's events for its whole life, so it must outlive it.
  /// </summary>
  public ClPeerConnection CreatePeerConnection(ClIceServerVector servers, ClStringVector constraints, ClObserverProxy observer, string d) {
    // Null arguments pass as zero handles. An engine error returns a zero pointer and is thrown on
    // the next line.
    IntPtr cPtr = ClWebRTCPINVOKE.ClPeerConnectionFactory_CreatePeerConnection(swigCPtr, ClIceServerVector.getCPtr(servers), ClStringVector.getCPtr(constraints), ClObserverProxy.getCPtr(observer), d);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
    // The new wrapper owns the native connection, so disposing or finalizing it deletes the
    // connection.
    return (cPtr == IntPtr.Zero) ? null : new ClPeerConnection(cPtr, true);
  }

}

}
