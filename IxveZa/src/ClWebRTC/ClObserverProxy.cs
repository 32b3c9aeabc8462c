namespace ClWebRTC {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// A native observer that routes engine callbacks to a managed call: peer-connection events,
/// SDP creation, SDP setting or stats, depending on how AbstractCall created it. The native
/// object is deleted with this wrapper.
/// </summary>
public class ClObserverProxy : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ClObserverProxy(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(ClObserverProxy obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClObserverProxy() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClWebRTCPINVOKE.delete_ObserverProxy(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

}

}
