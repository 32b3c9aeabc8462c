using System;
using System.Linq;
using System.Threading;
using IxveZa;
using Quavotix.ViewModels;

namespace Quavotix.Peer
{
	public static partial class Commands
	{
		static IVoipCall sCall;
		static VoipConferenceViewModel sConference;

		/// <summary>
		/// Keeps each incoming call (the program's call screen rings it), with the conference
		/// service listening for the rooms' ringing.
		/// </summary>
		public static string voipready (string args)
		{
			foreground ("");
			SpinWait.SpinUntil (() => AppServices.InboxService.CurrentState == InboxServiceState.Loaded, 10000);
			_ = AppServices.VoipConferenceService;
			SpinWait.SpinUntil (() => AppServices.VoipService.CurrentState == VoipServiceState.Active, 10000);
			AppServices.VoipService.CallReceived += VoipService_HandleCallReceived;
			return AppServices.VoipService.CurrentState.ToString ();
		}

		static void VoipService_HandleCallReceived (object sender, VoipCallReceivedEventArgs e)
		{
			sCall = e.Call;
		}

		/// <summary>
		/// "STATE": the latest call's state once it is STATE, or after 10 seconds.
		/// </summary>
		public static string state (string args)
		{
			SpinWait.SpinUntil (() => Current ()?.CurrentState.ToString () == args, 10000);
			return Current ()?.CurrentState.ToString () ?? "none";
		}

		static IVoipCall Current () => AppServices.VoipService.GetCurrent () ?? sCall;

		/// <summary>
		/// "EMAIL": calls that person as the call screen does; the call's state once it rings there.
		/// </summary>
		public static string call (string email)
		{
			sCall = AppServices.VoipService.StartCall (AppServices.DirectoryService.GetEmployeeByEmail (email).Id);
			sCall.Ring ();
			return state ("Ringing");
		}

		public static string answer (string args)
		{
			Current ().Accept ();
			return state ("Incall");
		}

		public static string reject (string args)
		{
			Current ().Reject ();
			return state ("EndedLocal");
		}

		public static string hangup (string args)
		{
			Current ().Hangup ();
			return state ("EndedLocal");
		}

		/// <summary>
		/// "on|off"
		/// </summary>
		public static string mute (string args)
		{
			Current ().MuteSound (args == "on");
			return Current ().IsMuted ? "muted" : "unmuted";
		}

		/// <summary>
		/// "on|off": the speaker or the earpiece, as the call screen's button switches them.
		/// </summary>
		public static string speaker (string args)
		{
			PlatformStuff.Audio.Path = args == "on" ? AudioPath.Speaker : AudioPath.Receiver;
			return PlatformStuff.Audio.Path.ToString ();
		}

		/// <summary>
		/// "EMAIL": the call log with that person, after the inbox is fetched again.
		/// </summary>
		public static string calllog (string email)
		{
			AppServices.InboxService.RefreshAsync (true).Wait ();
			var peer = AppServices.DirectoryService.GetEmployeeByEmail (email);
			var log = AppServices.InboxService.GetVoipCallLog (AppServices.InboxService.CreatePrivateConversation (peer));
			return log == null ? "" : string.Join ("\n", log.Select (x => x.ToString ()));
		}

		/// <summary>
		/// "GROUPID": the room's conference screen state once it rings here (and the directory has
		/// the room), or after 10 seconds.
		/// </summary>
		public static string confring (string args)
		{
			ClGroup group = null;
			SpinWait.SpinUntil (() => (group = AppServices.DirectoryService.GetGroup (int.Parse (args))) != null
				&& AppServices.VoipConferenceService.FindCall (group.Id)?.IsRinging == true, 10000);
			sConference = new VoipConferenceViewModel (group, true);
			sConference.Init ();
			return sConference.GetConferenceState ().ToString ();
		}

		public static string confanswer (string args)
		{
			sConference.JoinConferenceIncoming ();
			SpinWait.SpinUntil (() => sConference.ActiveCall.CurrentState == VoipCallState.Incall, 10000);
			return sConference.ActiveCall.CurrentState.ToString ();
		}

		/// <summary>
		/// Declines the ringing conference, or leaves it.
		/// </summary>
		public static string confleave (string args)
		{
			var call = sConference.ActiveCall;
			sConference.LeaveConference ();
			SpinWait.SpinUntil (() => call.CurrentState.IsEnded (), 10000);
			return call.CurrentState.ToString ();
		}
	}
}
