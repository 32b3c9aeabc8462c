using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxveZa;

namespace Quavotix.Peer
{
	public static partial class Commands
	{
		/// <summary>
		/// Brings the app to the front, as a shown screen does, once its directory and broker are up.
		/// </summary>
		public static string foreground (string args)
		{
			SpinWait.SpinUntil (() => AppServices.DirectoryService.CurrentState == DirectoryServiceState.Loaded
				&& AppServices.InstantMessagingService.CurrentState == InstantMessagingServiceState.Online, 10000);
			AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
			return AppServices.InstantMessagingService.CurrentState.ToString ();
		}

		/// <summary>
		/// "TITLE": saves the user's own title, once the profile has loaded.
		/// </summary>
		public static string settitle (string title)
		{
			SpinWait.SpinUntil (() => AppServices.DirectoryService.CurrentState == DirectoryServiceState.Loaded, 10000);
			var self = AppServices.DirectoryService.GetSelf ().Copy ();
			self.Title = title;
			AppServices.DirectoryService.SaveAsync (new List<ClEmployee> { self }).Wait ();
			return AppServices.DirectoryService.GetSelf ().Title;
		}

		/// <summary>
		/// "ID NAME": the room's name once it is NAME, or after 10 seconds.
		/// </summary>
		public static string room (string args)
		{
			var a = args.Split (' ', 2);
			Func<string> name = () => AppServices.DirectoryService.GetGroup (int.Parse (a[0]))?.Name;
			SpinWait.SpinUntil (() => name () == a[1], 10000);
			return name ();
		}

		/// <summary>
		/// "EMAIL TITLE": the person's title once it is TITLE, or after 10 seconds.
		/// </summary>
		public static string title (string args)
		{
			var a = args.Split (' ', 2);
			Func<string> title = () => AppServices.DirectoryService.GetEmployeeByEmail (a[0])?.Title;
			SpinWait.SpinUntil (() => title () == a[1], 10000);
			return title ();
		}
	}
}
