using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxveZa;

namespace Quavotix.Peer
{
	/// <summary>
	/// Chat, inbox and presence, as the chat screen drives them.
	/// </summary>
	public static partial class Commands
	{
		static readonly List<ConversationMessageBase> sLive = new List<ConversationMessageBase> ();
		static readonly Dictionary<string, IAppLocation> sLocations = new Dictionary<string, IAppLocation> ();
		static bool sListening;

		static void Until (Func<bool> done, string what)
		{
			for (int i = 0; i < 200 && !done (); i++)
				Thread.Sleep (50);
			if (!done ())
				throw new TimeoutException (what);
		}

		/// <summary>
		/// Waits for the inbox and the link to the broker; the new messages are kept from here on.
		/// </summary>
		static IInboxService Inbox ()
		{
			// The app on screen (BaseActivity does this once a window has the focus).
			AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
			var inbox = AppServices.InboxService;
			Until (() => inbox.HasData () && AppServices.InstantMessagingService.CurrentState == InstantMessagingServiceState.Online, "inbox");
			if (!sListening)
				inbox.NewMessages += HandleNewMessages;
			sListening = true;
			return inbox;
		}

		static void HandleNewMessages (object sender, ConversationMessageEventArgs e)
		{
			lock (sLive)
				sLive.AddRange (e.NewMessages);
		}

		static Conversation Conv (string id)
		{
			var inbox = Inbox ();
			// A refresh that was under way when the conversation was made may have dropped it again.
			for (int i = 0; i < 10 && inbox.GetConversation (id) == null; i++)
				inbox.RefreshAsync (true).Wait (10000);
			return inbox.GetConversation (id) ?? throw new InvalidOperationException ("no conversation " + id);
		}

		/// <summary>
		/// "EMAIL": the private conversation with that person; its id.
		/// </summary>
		public static string chatwith (string email)
		{
			var peer = AppServices.DirectoryService.GetEmployees ().First (e => e.EmailAddress == email);
			return Inbox ().CreatePrivateConversation (peer).Id;
		}

		/// <summary>
		/// "ROOM": the group conversation of that room; its id.
		/// </summary>
		public static string chatinroom (string name)
		{
			var dir = AppServices.DirectoryService;
			var group = dir.GetGroups (dir.GetSelf ().Id).First (g => g.Name == name);
			return Inbox ().CreateGroupConversation (group).Id;
		}

		/// <summary>
		/// "CID TEXT": sends, and waits for the server's copy (delivered).
		/// </summary>
		public static string send (string args)
		{
			var a = args.Split (' ', 2);
			var id = Inbox ().SendMessage (Conv (a [0]), a [1]).Id;
			Until (() => { lock (sLive) return sLive.Any (m => m.Id == id && m.ReceptionState != ConversationMessageReceptionState.Pending); }, "delivered " + id);
			return id;
		}

		/// <summary>
		/// "CID TEXT": waits for that message to come in; whether it came live, and whether it is stored.
		/// </summary>
		public static string received (string args)
		{
			var a = args.Split (' ', 2);
			var conv = Conv (a [0]);
			Func<ConversationMessageBase> live = () => { lock (sLive) return sLive.FirstOrDefault (m => m.Conversation.Id == conv.Id && m.GetText () == a [1]); };
			Until (() => live () != null, "message " + a [1]);
			var stored = Inbox ().GetCachedMessages (conv).Any (m => m.Id == live ().Id);
			return "live " + live ().AuthorEmail + (stored ? " stored" : "");
		}

		/// <summary>
		/// "CID": opens the chat as the chat screen does, which marks it read and sends the receipt.
		/// </summary>
		public static string read (string cid)
		{
			var chat = new ChatViewModel (Conv (cid));
			chat.Init ();
			chat.MarkLastReadTime (true);
			chat.DeInit ();
			return "unread " + Conv (cid).NumUnreadMessages ();
		}

		/// <summary>
		/// "CID STATE": enters the chat and sets the presence (Available, Away).
		/// </summary>
		public static string presence (string args)
		{
			var a = args.Split (' ');
			var presence = AppServices.PresenceService;
			presence.SetLocation (Location (a [0])).Wait ();
			presence.SetPresence ((PresenceState)Enum.Parse (typeof (PresenceState), a [1])).Wait ();
			return a [1];
		}

		/// <summary>
		/// "CID": a key stroke in the chat.
		/// </summary>
		public static string typing (string cid)
		{
			AppServices.PresenceService.SignalTyping (Location (cid), true).Wait ();
			return "typing";
		}

		static IAppLocation Location (string cid)
		{
			IAppLocation location;
			if (!sLocations.TryGetValue (cid, out location))
				sLocations [cid] = location = new ConversationLocation (Conv (cid));
			return location;
		}
	}
}
