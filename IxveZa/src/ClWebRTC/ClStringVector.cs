namespace ClWebRTC {

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native std::vector of strings, such as the SDP constraints. It enumerates, so a
/// collection initializer can fill it.
/// </summary>
public class ClStringVector : IDisposable, IEnumerable<string> {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal ClStringVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Null maps to a zero handle, so a missing vector can still be passed to the engine.
  /// </summary>
  internal static HandleRef getCPtr(ClStringVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClStringVector() {
    Dispose();
  }

  /// <summary>
  /// Repeat calls do nothing. The native vector is deleted only while this wrapper owns it.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClWebRTCPINVOKE.delete_ClStringVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public ClStringVector() : this(ClWebRTCPINVOKE.new_ClStringVector(), true) {
  }

  public void Add(string value) {
    ClWebRTCPINVOKE.ClStringVector_Add(swigCPtr, value);
    ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
  }

  public int Count {
    get {
      int ret = ClWebRTCPINVOKE.ClStringVector_size(swigCPtr);
      ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
      return ret;
    }
  }

  /// <summary>
  /// The index is not checked here. An error the engine raises comes back as an exception from
  /// Rethrow.
  /// </summary>
  public string this[int index] {
    get {
      string ret = ClWebRTCPINVOKE.ClStringVector_getitem(swigCPtr, index);
      ClWebRTCPINVOKE.SWIGPendingException.Rethrow();
      return ret;
    }
  }

  /// <summary>
  /// Count is re-read on every step, so each step makes two native calls, and strings added during
  /// enumeration are included.
  /// </summary>
  public IEnumerator<string> GetEnumerator() {
    for (int i = 0; i < Count; i++) {
      yield return this[i];
    }
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

}

}
