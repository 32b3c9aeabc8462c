using System;

namespace IxveZa
{
	public interface IAppLocation
	{
		Uri Url { get; }
		string Path { get; }
	}

	public interface IPresenceService
	{
		event EventHandler<EmployeeUpdateEventArgs> EmployeeUpdate;

		/// <summary>
		/// With no location given, presence is sent to the current location.
		/// </summary>
		System.Threading.Tasks.Task SetPresence(PresenceState presenceState, IAppLocation location = default(IAppLocation));
		System.Threading.Tasks.Task SignalTyping(IAppLocation location, bool isTyping);
		System.Threading.Tasks.Task SignalSpeaking(IAppLocation location, bool isSpeaking);
		/// <summary>
		/// Looks up presence for one employee by directory id.
		/// </summary>
		PresenceDescriptor GetPresence(int employeeId);
		System.Threading.Tasks.Task SetLocation(IAppLocation location);
	}
}
