namespace ClWebRTC {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native std::vector of ICE servers. Add copies the server, so the server wrapper may
/// be disposed afterwards.
/// </summary>
public class ClIceServerVector : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ClIceServerVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so a missing vector can still be passed to the engine.
  /// </summary>
  internal static HandleRef getCPtr(ClIceServerVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClIceServerVector() {
    Dispose();
  }

  /// <summary>
  /// Repeat calls do nothing because the pointer is zeroed on the first call. The native vector is
  /// deleted only while this wrapper owns it.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClWebRTCPINVOKE.delete_ClIceServerVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public ClIceServerVector() : this(ClWebRTCPINVOKE.new_ClIceServerVector(), true) {
  }

  public void Add(ClIceServer server) {
    ClWebRTCPINVOKE.ClIceServerVector_Add(swigCPtr, ClIceServer.getCPtr(server));
    // An engine error caught by the guard is thrown here, on the calling thread.
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  public int Count {
    get {
      int ret = ClWebRTCPINVOKE.ClIceServerVector_size(swigCPtr);
      ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
      return ret;
    }
  }

}

}
