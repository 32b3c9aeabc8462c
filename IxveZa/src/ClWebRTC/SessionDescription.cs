/*
 * Declares the signaling states, and the callbacks for setting and creating session descriptions.
 * A successful creation passes the description's type and SDP text, and each failure passes an
 * error string.
 */
using System;

namespace ClWebRTC
{
// ReSharper disable InconsistentNaming
    public enum ClSignalingState
    {
        kStable,
        kHaveLocalOffer,
        kHaveLocalPrAnswer,
        kHaveRemoteOffer,
        kHaveRemotePrAnswer,
        kClosed,
    }
// ReSharper restore InconsistentNaming

    public delegate void SetSdp_OnSuccess(IntPtr _obs);

    public delegate void SetSdp_OnFailure(IntPtr _obs, string error);

    public delegate void CreateSdp_OnSuccess(IntPtr _obs, string type, string sdp);

    public delegate void CreateSdp_OnFailure(IntPtr _obs, string error);
}
