/*
 * Wraps a native ICE server record (uri, username and password) in a managed object that keeps the
 * native pointer in a HandleRef. It frees that record through ClWebRTCPINVOKE.delete_ClIceServer
 * only when this wrapper owns it. Each property accessor calls into ClWebRTCPINVOKE and then
 * throws any exception the native call left pending.
 */
namespace ClWebRTC {

using System;
using System.Runtime.InteropServices;

public class ClIceServer : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  /// <summary>
  /// cMemoryOwn decides whether Dispose deletes the native object; pass false when something else
  /// frees it.
  /// </summary>
  internal ClIceServer(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  public ClIceServer() : this(ClWebRTCPINVOKE.new_ClIceServer(), true) {
  }

  /// <summary>
  /// A null wrapper yields an IntPtr.Zero handle, so native calls get a null pointer instead of a
  /// NullReferenceException here.
  /// </summary>
  internal static HandleRef getCPtr(ClIceServer obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~ClIceServer() {
    Dispose();
  }

  /// <summary>
  /// The handle is zeroed after the delete, so a second Dispose, or the finalizer after an explicit
  /// Dispose, does nothing.
  /// </summary>
  public virtual void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          ClWebRTCPINVOKE.delete_ClIceServer(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public string uri {
    set {
      ClWebRTCPINVOKE.ClIceServer_uri_set(swigCPtr, value);
      // Checked after every native call so that an error raised inside it surfaces as a managed
      // exception.
      if (ClWebRTCPINVOKE.SWIGPendingException.Pending) throw ClWebRTCPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      string ret = ClWebRTCPINVOKE.ClIceServer_uri_get(swigCPtr);
      if (ClWebRTCPINVOKE.SWIGPendingException.Pending) throw ClWebRTCPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public string username {
    set {
      ClWebRTCPINVOKE.ClIceServer_username_set(swigCPtr, value);
      if (ClWebRTCPINVOKE.SWIGPendingException.Pending) throw ClWebRTCPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      string ret = ClWebRTCPINVOKE.ClIceServer_username_get(swigCPtr);
      if (ClWebRTCPINVOKE.SWIGPendingException.Pending) throw ClWebRTCPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

  public string password {
    set {
      ClWebRTCPINVOKE.ClIceServer_password_set(swigCPtr, value);
      if (ClWebRTCPINVOKE.SWIGPendingException.Pending) throw ClWebRTCPINVOKE.SWIGPendingException.Retrieve();
    } 
    get {
      string ret = ClWebRTCPINVOKE.ClIceServer_password_get(swigCPtr);
      if (ClWebRTCPINVOKE.SWIGPendingException.Pending) throw ClWebRTCPINVOKE.SWIGPendingException.Retrieve();
      return ret;
    } 
  }

}

}
