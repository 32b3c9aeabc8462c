/*
 * Declares the callback delegates and state enums for peer connection events. Every delegate here
 * takes an IntPtr handle first, followed by any event data: a new signaling or ICE state, DTMF
 * tones, an ICE candidate's mid, index and SDP text, or a stats report string.
 */
using System;

namespace ClWebRTC
{
    public delegate void PeerConnection_OnSignalingChange(IntPtr _obs, ClSignalingState newState);

    public delegate void PeerConnection_OnAddStream(IntPtr _obs);

    public delegate void PeerConnection_OnRemoveStream(IntPtr _obs);

    public delegate void PeerConnection_OnDtmfToneChange(IntPtr _obs, string tones);

    /// <summary>
    /// The mid and index identify the media section that the candidate text in sdp belongs to, as
    /// in WebRTC's ICE candidate fields.
    /// </summary>
    public delegate void PeerConnection_OnIceCandidate(IntPtr _obs, string mid, int index, string sdp);

    public delegate void PeerConnection_OnIceComplete(IntPtr _obs);

    public delegate void PeerConnection_OnError(IntPtr _obs);

    public delegate void PeerConnection_OnRenegotiationNeeded(IntPtr _obs);

    /// <summary>
    /// The stats report arrives as one string, not as structured values.
    /// </summary>
    public delegate void GetStats_OnComplete(IntPtr _obs, string report);

// ReSharper disable InconsistentNaming
    public enum ClIceConnectionState
    {
        kIceConnectionNew,
        kIceConnectionChecking,
        kIceConnectionConnected,
        kIceConnectionCompleted,
        kIceConnectionFailed,
        kIceConnectionDisconnected,
        kIceConnectionClosed,
    }

    public enum ClIceGatheringState
    {
        kIceGatheringNew,
        kIceGatheringGathering,
        kIceGatheringComplete,
    }

    public enum ClIceState
    {
        kIceNew,
        kIceGathering,
        kIceWaiting,
        kIceChecking,
        kIceConnected,
        kIceCompleted,
        kIceFailed,
        kIceClosed,
    }

    /// <summary>
    /// Says which of the two state kinds is meant: signaling state or ICE state.
    /// </summary>
    public enum ClStateType
    {
        kSignalingState,
        kIceState,
    }

    public delegate void PeerConnection_OnIceConnectionChange(IntPtr _obs, ClIceConnectionState newState);

    public delegate void PeerConnection_OnIceGatheringChange(IntPtr _obs, ClIceGatheringState newState);
// ReSharper restore InconsistentNaming
}
