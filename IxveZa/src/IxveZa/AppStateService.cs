using System.Threading;

namespace IxveZa
{
	/// <summary>
	/// Run modes rank Init &lt; Background &lt; Foreground; a request is allowed when the app runs at
	/// that mode or a higher one, and, while restricted, only for essential work.
	/// </summary>
	public class AppStateService : ClServiceBase<AppState>, IAppStateService
	{
		readonly ManualResetEvent foregroundWaitHandle = new ManualResetEvent (false);

		public AppStateService ()
		{
			CurrentState = new AppState (AppRunMode.Init, false);
		}

		public EventWaitHandle ForegroundWaitHandle { get { return foregroundWaitHandle; } }

		public void SetRestriction (bool isRestricted)
		{
			SetNewState (new AppState (CurrentState.RunMode, isRestricted));
		}

		public void SetRunMode (AppRunMode newMode)
		{
			if (newMode == AppRunMode.Foreground)
				foregroundWaitHandle.Set ();
			else
				foregroundWaitHandle.Reset ();
			SetNewState (new AppState (newMode, CurrentState.IsRestricted));
		}

		public bool CanInit (AppRunMode requestedMode, bool isEssential = false)
		{
			return CanRun (requestedMode, isEssential);
		}

		public bool CanRun (AppRunMode requestedMode, bool isEssential = false)
		{
			var state = CurrentState;
			return (isEssential || !state.IsRestricted) && state.RunMode >= requestedMode;
		}
	}
}
