using System;
using System.Linq;
using System.Timers;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// The current call as the screens show it: the peer, the call's state and network figures,
	/// and the text of the call banner. Events are raised off the main thread. CallFinished lets
	/// go of the call.
	/// </summary>
	public class VoipViewModel
	{
		private readonly IDirectoryService mDirService;
		private readonly Timer mDurationTimer;

		public VoipViewModel(IDirectoryService directoryService, IVoipCall voip)
		{
			mDirService = directoryService;
			Voip = voip;
			Peer = ResolvePeer();

			// The banner shows the call's running time, so it changes every second in call.
			mDurationTimer = new Timer(1000);
			mDurationTimer.Elapsed += (sender, e) => CallStateMessageChanged?.Invoke(this, EventArgs.Empty);
			mDurationTimer.Enabled = Voip.CurrentState == VoipCallState.Incall;

			Voip.StateChanged += HandleCallStateChanged;
			Voip.Stats.Reported += HandleStatsReported;
			Voip.Stats.NetworkQualityChanged += HandleNetworkQualityChanged;
			mDirService.AfterEmployeeUpdate += HandleEmployeeUpdate;
		}

		#region events
		public event EventHandler<VoipCallStateChangedEventArgs> StateChanged;
		public event EventHandler<VoipCallStatsReportedEventArgs> StatsReported;
		public event EventHandler<VoipNetworkQualityChangedEventArgs> NetworkQualityChanged;
		public event EventHandler PeerUpdated;
		public event EventHandler CallStateMessageChanged;
		#endregion

		#region properties
		public IVoipCall Voip { get; private set; }

		/// <summary>
		/// The other employee; for a group call a placeholder named after the group, with id 0.
		/// </summary>
		public ClEmployee Peer { get; private set; }
		#endregion

		/// <summary>
		/// The call banner's text. On the call's own screen the name is already shown, so only the
		/// state is given.
		/// </summary>
		public string GetCallStateString(bool isOnVoipUi)
		{
			string state;
			switch (Voip.CurrentState)
			{
				case VoipCallState.Routing:
					state = "Calling...";
					break;
				case VoipCallState.Ringing:
					state = "Ringing...";
					break;
				case VoipCallState.Incoming:
					state = "Incoming call";
					break;
				case VoipCallState.Connecting:
					state = "Connecting...";
					break;
				case VoipCallState.Incall:
					var elapsed = Voip.StartTime == DateTime.MinValue ? TimeSpan.Zero : DateTime.UtcNow - Voip.StartTime;
					state = string.Format("{0}:{1:00}", (int)elapsed.TotalMinutes, elapsed.Seconds);
					break;
				default:
					state = "Call ended";
					break;
			}
			if (isOnVoipUi)
			{
				return state;
			}
			return string.Format("{0}: {1} - touch to return to the call", Peer.GetDisplayName(), state);
		}

		public void CallFinished()
		{
			mDurationTimer.Enabled = false;
			Voip.StateChanged -= HandleCallStateChanged;
			Voip.Stats.Reported -= HandleStatsReported;
			Voip.Stats.NetworkQualityChanged -= HandleNetworkQualityChanged;
			mDirService.AfterEmployeeUpdate -= HandleEmployeeUpdate;
		}

		private ClEmployee ResolvePeer()
		{
			if (Voip.IsGroupCall)
			{
				var group = mDirService.GetGroup(Voip.PeerId);
				return new ClUnknownEmployee { FirstName = group != null ? group.GetDisplayName() : "Conference", Id = 0 };
			}
			// A caller outside the local directory keeps the name the call brought along.
			var caller = Voip.CallerInfo;
			return mDirService.GetEmployeeOrUnknownEmployeeById(Voip.PeerId, e =>
			{
				if (caller != null && caller.Id == Voip.PeerId)
				{
					e.FirstName = caller.FirstName;
					e.LastName = caller.LastName;
					e.EmailAddress = caller.EmailAddress;
				}
			});
		}

		private void HandleCallStateChanged(object sender, VoipCallStateChangedEventArgs e)
		{
			// Changes are raised on pool threads and may arrive out of order, so the call's own
			// state decides.
			mDurationTimer.Enabled = Voip.CurrentState == VoipCallState.Incall;
			StateChanged?.Invoke(this, e);
			CallStateMessageChanged?.Invoke(this, EventArgs.Empty);
		}

		private void HandleStatsReported(object sender, VoipCallStatsReportedEventArgs e)
		{
			StatsReported?.Invoke(this, e);
		}

		private void HandleNetworkQualityChanged(object sender, VoipNetworkQualityChangedEventArgs e)
		{
			NetworkQualityChanged?.Invoke(this, e);
		}

		private void HandleEmployeeUpdate(object sender, EmployeeUpdateEventArgs e)
		{
			if (Voip.IsGroupCall || e.Employees == null || !e.Employees.Any(emp => emp.Id == Voip.PeerId))
			{
				return;
			}
			Peer = ResolvePeer();
			PeerUpdated?.Invoke(this, EventArgs.Empty);
		}
	}
}
