using System;
using IxveZa;

namespace Voip.Core
{

	/// <summary>
	/// Provides additional information when a call terminates.
	/// </summary>
	public class CallTerminateInfo
	{
		internal CallTerminateInfo(bool isFromLocal, string reason)
		{
			IsFromLocal = isFromLocal;
			Reason = reason;
		}

		/// <summary>
		///     True implies the termination was requested by the local employee.
		/// </summary>
		public bool IsFromLocal { get; private set; }

		/// <summary>
		/// Presents the reason for the termination.
		/// </summary>
		public string Reason { get; private set; }

		/// <summary>
		/// Maps termination details onto a voip call state
		/// </summary>
		/// <returns></returns>
		public VoipCallState MapToState()
		{
			// Explicit reasons win over the side that ended the call; only unlisted reasons use
			// IsFromLocal.
			switch (Reason)
			{
				case "bad-quality":
					return VoipCallState.EndedDropped;
				case "busy":
					return VoipCallState.EndedBusy;
				case "connection-error":
				case "internal-error":
					// No way to get the peer to hang up.
					// Presumably the call landed in a different service in the cloud.
					return VoipCallState.EndedFailed;
				default:
					if (IsFromLocal)
					{
						return VoipCallState.EndedLocal;
					}
					// A remote reject becomes rejected; any other unlisted remote reason becomes
					// ended by the remote side.
					if (Reason == "reject")
					{
						return VoipCallState.EndedRejected;
					}
					return VoipCallState.EndedRemote;
			}
		}
	}

	/// <summary>
	/// Encapsulates a SDP message
	/// </summary>
	public class SessionDescription
	{
		internal SessionDescription(string typ, string description)
		{
			// Lower-cased so comparisons with offer, answer and pranswer ignore case; a null type
			// throws here.
			Typ = typ.ToLower();
			Description = description;
		}
		
		/// <summary>
		/// Type of SDP message.  Valid for offer, answer or pranswer.
		/// </summary>
		public string Typ { get; private set; }

		/// <summary>
		///  SDP string.
		/// </summary>
		public string Description { get; private set; }
	}
}
