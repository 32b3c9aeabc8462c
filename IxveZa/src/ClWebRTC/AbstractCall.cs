using System;
using System.Runtime.InteropServices;

namespace ClWebRTC
{
    /// <summary>
    /// Bridges the native observers to a managed call. The observer pointer given to the engine
    /// is a weak handle to this call, so one static delegate per callback routes to the right
    /// call, and callbacks for a collected call are dropped. Callbacks arrive on the engine's
    /// signalling thread; subclasses post their work onward.
    /// </summary>
    public abstract class AbstractCall
    {
        #region static callbacks
        // Held in static fields so the delegates handed to native code are never collected.
        private static readonly PeerConnection_OnSignalingChange sOnSignalingChange = (o, s) => Route(o, c => c.OnSignalingChange(s));
        private static readonly PeerConnection_OnAddStream sOnAddStream = o => Route(o, c => c.OnAddStream());
        private static readonly PeerConnection_OnRemoveStream sOnRemoveStream = o => Route(o, c => c.OnRemoveStream());
        private static readonly PeerConnection_OnDtmfToneChange sOnDtmfToneChange = (o, t) => Route(o, c => c.OnDtmfToneChange(t));
        private static readonly PeerConnection_OnIceCandidate sOnIceCandidate = (o, m, i, s) => Route(o, c => c.OnIceCandidate(m, i, s));
        private static readonly PeerConnection_OnIceComplete sOnIceComplete = o => Route(o, c => c.OnIceComplete());
        private static readonly PeerConnection_OnError sOnError = o => Route(o, c => c.OnError());
        private static readonly PeerConnection_OnRenegotiationNeeded sOnRenegotiationNeeded = o => Route(o, c => c.OnRenegotiationNeeded());
        private static readonly PeerConnection_OnIceConnectionChange sOnIceConnectionChange = (o, s) => Route(o, c => c.OnIceConnectionChange(s));
        private static readonly PeerConnection_OnIceGatheringChange sOnIceGatheringChange = (o, s) => Route(o, c => c.OnIceGatheringChange(s));
        private static readonly CreateSdp_OnSuccess sOnCreateSdpSuccess = (o, t, s) => Route(o, c => c.OnCreateSdpSuccess(t, s));
        private static readonly CreateSdp_OnFailure sOnCreateSdpFailure = (o, e) => Route(o, c => c.OnCreateSdpFailure(e));
        private static readonly SetSdp_OnSuccess sOnSetSdpSuccess = o => Route(o, c => c.OnSetSdpSuccess());
        private static readonly SetSdp_OnFailure sOnSetSdpFailure = (o, e) => Route(o, c => c.OnSetSdpFailure(e));
        private static readonly GetStats_OnComplete sOnStatsComplete = (o, r) => Route(o, c => c.OnStatsComplete(r));

        /// <summary>
        /// Maps the observer pointer back to its call. A collected call leaves the weak handle with
        /// a null target, and a target that is not an AbstractCall also gives null, so either way
        /// the callback is dropped.
        /// </summary>
        private static void Route(IntPtr obs, Action<AbstractCall> callback)
        {
            AbstractCall call;
            try
            {
                call = GCHandle.FromIntPtr(obs).Target as AbstractCall;
            }
            catch (InvalidOperationException)
            {
                // The handle was freed with its call.
                return;
            }
            if (call != null)
            {
                callback(call);
            }
        }
        #endregion

        /// <summary>
        /// Weak, so the native observers never keep the call alive. It is freed only by the
        /// finalizer.
        /// </summary>
        private GCHandle mHandle;

        protected AbstractCall()
        {
            // Allocated before any proxy, so all four proxies carry the same pointer and any of
            // their callbacks reaches this call.
            mHandle = GCHandle.Alloc(this, GCHandleType.Weak);
            IntPtr obs = GCHandle.ToIntPtr(mHandle);

            // The engine keeps the static delegates, never per-call ones, so a call being
            // collected cannot leave the engine holding a dead delegate.
            PeerConnectionObserverProxy = new ClObserverProxy(ClWebRTCPINVOKE.new_PeerConnectionObserverProxy(obs,
                sOnSignalingChange, sOnAddStream, sOnRemoveStream, sOnDtmfToneChange, sOnIceCandidate, sOnIceComplete,
                sOnError, sOnRenegotiationNeeded, sOnIceConnectionChange, sOnIceGatheringChange), true);
            CreateSdpObserverProxy = new ClObserverProxy(ClWebRTCPINVOKE.new_CreateSdpObserverProxy(obs, sOnCreateSdpSuccess, sOnCreateSdpFailure), true);
            SetSdpObserverProxy = new ClObserverProxy(ClWebRTCPINVOKE.new_SetSdpObserverProxy(obs, sOnSetSdpSuccess, sOnSetSdpFailure), true);
            StatsObserverProxy = new ClObserverProxy(ClWebRTCPINVOKE.new_StatsObserverProxy(obs, sOnStatsComplete), true);
        }

        /// <summary>
        /// Runs only once the call is unreachable. Callbacks arriving later hit the freed or empty
        /// handle and are dropped by Route.
        /// </summary>
        ~AbstractCall()
        {
            if (mHandle.IsAllocated)
            {
                mHandle.Free();
            }
        }

        #region observer proxies
        /// <summary>
        /// A connection created with one of these must not outlive it, since the engine calls back
        /// through it for the connection's whole life.
        /// </summary>
        protected ClObserverProxy PeerConnectionObserverProxy { get; private set; }
        protected ClObserverProxy CreateSdpObserverProxy { get; private set; }
        protected ClObserverProxy SetSdpObserverProxy { get; private set; }
        protected ClObserverProxy StatsObserverProxy { get; private set; }
        #endregion

        #region callbacks
        /// <summary>
        /// The default handlers do nothing, so a subclass overrides only the events it needs. All
        /// of them run on the engine's signalling thread.
        /// </summary>
        protected virtual void OnSignalingChange(ClSignalingState newState)
        {
        }

        protected virtual void OnAddStream()
        {
        }

        protected virtual void OnRemoveStream()
        {
        }

        protected virtual void OnDtmfToneChange(string tones)
        {
        }

        protected virtual void OnIceCandidate(string mid, int index, string sdp)
        {
        }

        protected virtual void OnIceComplete()
        {
        }

        protected virtual void OnError()
        {
        }

        protected virtual void OnRenegotiationNeeded()
        {
        }

        protected virtual void OnIceConnectionChange(ClIceConnectionState newState)
        {
        }

        protected virtual void OnIceGatheringChange(ClIceGatheringState newState)
        {
        }

        protected virtual void OnCreateSdpSuccess(string typ, string sdp)
        {
        }

        protected virtual void OnCreateSdpFailure(string error)
        {
        }

        protected virtual void OnSetSdpSuccess()
        {
        }

        protected virtual void OnSetSdpFailure(string error)
        {
        }

        protected virtual void OnStatsComplete(string report)
        {
        }
        #endregion
    }
}
