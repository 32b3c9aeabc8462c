using System;

namespace IxveZa
{
	/// <summary>
	/// Owns the current call and answers for this employee's voip address. The Start methods
	/// throw ActiveCallsExceededException while another call is active.
	/// </summary>
	public interface IVoipService : IServiceBase<VoipServiceState>
	{
		/// <summary>
		/// Raised off the main thread for a new incoming one-to-one call; the receiver rings it
		/// with IVoipCall.Ring.
		/// </summary>
		event EventHandler<VoipCallReceivedEventArgs> CallReceived;

		/// <summary>
		/// The current call, even while it is ending; null when there is none.
		/// </summary>
		IVoipCall GetCurrent();
		IVoipCall FindCall(string offerId);
		IVoipCall StartCall(int empId);
		IVoipCall StartGroupCall(int groupId);
		IVoipCall StartIncomingGroupCall(int groupId, string confId);
	}
}
