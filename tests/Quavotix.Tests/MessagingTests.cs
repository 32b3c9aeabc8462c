using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxveZa;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Quavotix.ViewModels;
using Xunit;
using static Quavotix.Tests.App;

namespace Quavotix.Tests
{
	/// <summary>
	/// Chat, inbox and presence: the app here as Alice, other users' apps as peers.
	/// </summary>
	public class MessagingTests
	{
		/// <summary>
		/// Signs in as the given user and returns only once the inbox has loaded and the messaging
		/// link is online, so a test can send and expect live traffic straight away.
		/// </summary>
		static IInboxService Inbox (string email = "alice@acme.example")
		{
			App.SignIn (email);
			// The app on screen (BaseActivity does this once a window has the focus).
			AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
			var inbox = AppServices.InboxService;
			// Both states are required: a loaded inbox with the link still offline would miss live
			// messages.
			Until (() => inbox.CurrentState == InboxServiceState.Loaded && AppServices.InstantMessagingService.CurrentState == InstantMessagingServiceState.Online, () => "inbox " + inbox.CurrentState);
			return inbox;
		}

		/// <summary>
		/// First throws when no employee has that address, so a mistyped email fails here.
		/// </summary>
		static ClEmployee Person (string email) =>
			AppServices.DirectoryService.GetEmployees ().First (e => e.EmailAddress == email);

		/// <summary>
		/// Runs one populate pass from the cache or the server and waits up to ten seconds for it
		/// to finish.
		/// </summary>
		internal static List<InboxEntry> Populate (InboxViewModel model, bool fromServer)
		{
			var done = new ManualResetEventSlim ();
			EventHandler<EventArgs> handler = (s, e) => done.Set ();
			// Subscribed before starting, so a pass that finishes at once is not missed.
			model.ModelPopulated += handler;
			model.StartPopulateModel (fromServer);
			Assert.True (done.Wait (10000), "populated");
			// Unsubscribed so that handlers do not pile up when the same model is populated again.
			model.ModelPopulated -= handler;
			return model.AllEntries;
		}

		[Fact]
		public void TheInboxListsConversationsWithLastMessageUnreadCountAndTime ()
		{
			var inbox = Inbox ();
			var model = new InboxViewModel (AppServices.DirectoryService, inbox, false, 0);
			using (var carol = new Peer ("carol@acme.example")) {
				// A conversation Alice does not know yet: its first message brings it in.
				var cid = carol.Do ("chatwith alice@acme.example");
				carol.Do ($"send {cid} Lunch?");
				carol.Do ($"send {cid} At noon");
				// Waits for live delivery, since a populate before it would not yet list the
				// conversation.
				Until (() => inbox.GetConversation (cid)?.LastMessage?.GetText () == "At noon", () => "live in the inbox");

				// The cached pass and the server pass must give the same entry.
				foreach (var fromServer in new[] { false, true }) {
					var entry = Populate (model, fromServer).First ();
					Assert.Equal (cid, entry.Conversation.Id);
					Assert.Equal ("Carol Clark", entry.GetTitle ());
					Assert.Equal ("At noon", entry.GetConversationLastMessage ().GetText ());
					// Both of Carol's messages are unread because Alice has read neither.
					Assert.Equal (2, entry.Conversation.NumUnreadMessages ());
					Assert.True (entry.IsUnread ());
					Assert.Equal (entry.GetConversationLastMessage ().DateSent, entry.RecentTime);
					Assert.InRange (entry.RecentTime, DateTime.UtcNow.AddMinutes (-1), DateTime.UtcNow);
				}
			}
			// Day labels count calendar days: a minute before midnight was yesterday.
			Assert.Equal ("Yesterday", DateTime.Today.AddMinutes (-1).DateFormattedRelativeToToday ());
		}

		[Fact]
		public void APrivateMessageIsDeliveredStoredAndReadByThePeer ()
		{
			var inbox = Inbox ();
			var conv = inbox.CreatePrivateConversation (Person ("bob@acme.example"));
			var chat = new ChatViewModel (conv);
			var got = new List<ConversationMessageBase> ();
			var reads = new List<ReadReceipt> ();
			// Handlers may run off the test thread while Until polls the lists, hence the locks.
			chat.NewMessage += (s, e) => { lock (got) got.AddRange (e.NewMessages); };
			chat.NewMessageRead += (s, e) => { lock (reads) reads.Add (e.NewReadReceipt); };
			// Init comes after subscribing so that no early event is lost.
			chat.Init ();
			using (var bob = new Peer ("bob@acme.example")) {
				// Both sides of a private chat must get the same conversation ID.
				Assert.Equal (conv.Id, bob.Do ("chatwith alice@acme.example"));
				var sent = inbox.SendMessage (conv, "Hi Bob");
				Until (() => { lock (got) return got.Any (m => m.Id == sent.Id && m.ReceptionState == ConversationMessageReceptionState.Delivered); }, () => "delivered");
				// Bob, now a suggestion, is no outside app user.
				var people = DirectoryTests.Populated (new DirectoryViewModel (AppServices.DirectoryService, null));
				Assert.DoesNotContain (people.GetEmployeesForTabType (DirectoryTabType.kDirectoryTabTypeQuavotixUser), e => e.Employee.Id == conv.PeerId);
				// The peer's reply says it got the message live from Alice and has it stored.
				Assert.Equal ("live alice@acme.example stored", bob.Do ($"received {conv.Id} Hi Bob"));

				Assert.Equal ("unread 0", bob.Do ("read " + conv.Id));
				Until (() => { lock (reads) return reads.Any (r => r.MessageId == sent.Id && r.EmployeeId == Person ("bob@acme.example").Id); }, () => "read receipt");
			}
			chat.DeInit ();
			// The chat is closed first; the server's stored copy must not hold the text in plain.
			Assert.DoesNotContain ("Hi Bob", App.Backend.Store.Conversations.First (c => c.Id == conv.Id).Messages.Last ().ToJsonString ());
		}

		[Fact]
		public void AMessageInARoomReachesAllItsMembers ()
		{
			var inbox = Inbox ();
			var dir = AppServices.DirectoryService;
			var sales = dir.GetGroups (dir.GetSelf ().Id).First (g => g.Name == "Sales");
			Assert.Equal (3, dir.GetGroupMembers (sales).Count ());
			using (var bob = new Peer ("bob@acme.example"))
			using (var carol = new Peer ("carol@acme.example")) {
				bob.Do ("chatwith alice@acme.example");
				var conv = inbox.CreateGroupConversation (sales);
				// The room conversation Carol opens by the group's name must have the same ID as
				// Alice's.
				Assert.Equal (conv.Id, carol.Do ("chatinroom Sales"));
				var sent = inbox.SendMessage (conv, "Team call at 3");
				Assert.Equal ("live alice@acme.example stored", bob.Do ($"received {conv.Id} Team call at 3"));
				Assert.Equal ("live alice@acme.example stored", carol.Do ($"received {conv.Id} Team call at 3"));
				// The author's own copy only reaches the cache once it comes back from the server.
				Until (() => inbox.GetCachedMessage (conv, sent.Id) != null, () => "the author's copy");
			}
		}

		[Fact]
		public void OlderMessagesPageInAndARestartShowsTheStoredInboxAndHistoryBeforeTheServers ()
		{
			var texts = Enumerable.Range (1, 25).Select (i => "m" + i).ToList ();
			using (var carol = new Peer ("carol@acme.example")) {
				var cid = carol.Do ("chatwith dave@acme.example");
				foreach (var t in texts)
					carol.Do ($"send {cid} {t}");
				// Dave was not signed in here: his app has none of them stored.
				var chat = new ChatViewModel (Inbox ("dave@acme.example").GetConversation (cid));
				chat.Init ();
				// Twenty of 25 gives m6 to m25.
				chat.GetMessagesAsync (20).Wait ();
				Assert.Equal (texts.Skip (5), chat.ImmutableMessages.Select (m => m.GetText ()));
				Assert.False (chat.WeHaveAllMessagesLocally ());
				// The next page brings in the remaining five, m1 to m5.
				chat.LoadMoreMessages ().Wait ();
				Assert.Equal (texts, chat.ImmutableMessages.Select (m => m.GetText ()));
				Assert.True (chat.WeHaveAllMessagesLocally ());
				chat.DeInit ();
				// Full pages from the server are kept too: the latest twenty, then twenty before the last.
				var recent = new ChatViewModel (chat.Conversation);
				recent.LoadMostRecentMessagesFromServerAndStoreInLocalCache ().Wait ();
				Assert.Equal (texts.Skip (5), recent.ImmutableMessages.Select (m => m.GetText ()));
				// Twenty before m25's date are m5 to m24, so m5 shows up only if this page ends
				// before the last message.
				recent.LoadMessagesAsyncFromServerMostRecentFromGivenDate (20, recent.GetLastMessage ().DateSent).Wait ();
				Assert.Contains ("m5", recent.ImmutableMessages.Select (m => m.GetText ()));
				recent.DeInit ();

				// The restart, with a message sent meanwhile: what the new services show from the
				// cache before the server has answered, then the server's inbox.
				AppServices.Logout ();
				// Sent while Dave is signed out, so only the server has m26.
				carol.Do ($"send {cid} m26");
				var inbox = AppServices.InboxService;
				List<string> stored = null;
				// Subscribed before signing in again, so the LoadedFromCache state is caught.
				inbox.StateChange += (s, e) => {
					if (e.NewState == InboxServiceState.LoadedFromCache)
						stored = new ChatViewModel (inbox.GetConversation (cid)).LoadAllCachedMessages ().Select (m => m.GetText ())
							.Append ("last " + inbox.GetConversation (cid).LastMessage.GetText ()).ToList ();
				};
				Inbox ("dave@acme.example");
				// The cache still ends at m25, before the server's inbox brings m26.
				Assert.Equal (texts.Append ("last m25"), stored);
				Assert.Equal ("m26", inbox.GetConversation (cid).LastMessage.GetText ());
				// Reading the chat above sent a receipt, which the server counts from.
				Assert.Equal (1, inbox.GetConversation (cid).NumUnreadMessages ());
			}
		}

		[Fact]
		public void TypingAndPresenceReachThePeerAndTheLastWillTellsOffline ()
		{
			var conv = Inbox ().CreatePrivateConversation (Person ("bob@acme.example"));
			var presence = AppServices.PresenceService;
			presence.SetLocation (new ConversationLocation (conv)).Wait ();
			Func<PresenceState> bobs = () => presence.GetPresence (Person ("bob@acme.example").Id).State;
			using (var bob = new Peer ("bob@acme.example")) {
				bob.Do ($"presence {conv.Id} Available");
				Until (() => bobs () == PresenceState.Available, () => "available: " + bobs ());
				bob.Do ("typing " + conv.Id);
				// Typing is a flag added to the availability state, not a state of its own.
				Until (() => bobs () == (PresenceState.Available | PresenceState.Typing), () => "typing: " + bobs ());
				Assert.Equal ("typing", Person ("bob@acme.example").GetDisplayPresence ());
				bob.Do ($"presence {conv.Id} Away");
				Until (() => bobs () == PresenceState.Away, () => "away: " + bobs ());
			}
			// Bob's helper has quit by now, so the offline state comes from the broker.
			Until (() => bobs () == PresenceState.Offline, () => "offline: " + bobs ());
		}

		[Fact]
		public void AChatStartedWithSeveralPeopleSignalsTypingInItsRoom ()
		{
			var published = new List<string> ();
			Func<InterceptingPublishEventArgs, Task> watch = e => {
				lock (published)
					published.Add (e.ApplicationMessage.Topic + " " + e.ApplicationMessage.ConvertPayloadToString ());
				return Task.CompletedTask;
			};
			Phones.Backend.Mqtt.InterceptingPublishAsync += watch;
			// The interceptor is removed in finally because the broker is shared with the other
			// tests.
			try {
				Phones.Run (Phones.NewDataFolder (), "--account wade@acme.example", "tap googleAccountsList 0", "wait 2500", "tap Nux_Welcome_Button",
					"tap Nux_Invite_Skip_Button", "tap inbox_action_chat", "tap list 0", "tap list 1", "tap contact_search_list_done_btn", "wait 1500",
					"type new_chat_text Hi both", "wait 500");
				// The interceptor may still be running on another thread.
				lock (published)
					Assert.Contains (published, p => p.StartsWith ("/clem/pres/conv/") && p.Contains ("\"s\":34"));
			} finally {
				Phones.Backend.Mqtt.InterceptingPublishAsync -= watch;
			}
		}

		[Fact]
		public void AHiddenConversationStaysOutUntilANewMessageAndTheBadgeIsReset ()
		{
			var inbox = Inbox ();
			var model = new InboxViewModel (AppServices.DirectoryService, inbox, false, 0);
			var badges = App.Backend.Store.Badges;
			int self = AppServices.DirectoryService.GetSelf ().Id;
			// Opening a room's conversation adds no row while it has no message, call or conference.
			var room = new GroupManager (new ClGroup (ClGroupType.Global, false));
			// A fresh name each run keeps this room apart from the rooms of earlier runs.
			room.Group.Name = "Quiet " + Guid.NewGuid ().ToString ("N");
			room.Owners.Add (AppServices.DirectoryService.GetSelf ());
			room.Members.Add (Person ("bob@acme.example"));
			room.CreateGroupAsync ().Wait ();
			var quiet = inbox.CreateGroupConversation (room.Group);
			// Just opened, the room has no message, so it must not be listed.
			Assert.DoesNotContain (Populate (model, false), e => e.Conversation.Id == quiet.Id);
			using (var dave = new Peer ("dave@acme.example")) {
				var cid = dave.Do ("chatwith alice@acme.example");
				dave.Do ($"send {cid} Old news");
				Until (() => inbox.GetConversation (cid)?.LastMessage?.GetText () == "Old news", () => "old news");
				// Hidden as of now, so only a message sent later brings the conversation back.
				inbox.SetDateHiddenAsync (inbox.GetConversation (cid), DateTime.UtcNow).Wait ();
				foreach (var fromServer in new[] { false, true })
					Assert.DoesNotContain (Populate (model, fromServer), e => e.Conversation.Id == cid);
				// A reload still under way would put back its older copy over the live message.
				inbox.RefreshAsync (true).Wait ();

				dave.Do ($"send {cid} Fresh news");
				Until (() => inbox.GetConversation (cid)?.LastMessage?.GetText () == "Fresh news", () => "fresh news");
				Assert.Contains (Populate (model, false), e => e.Conversation.Id == cid);
			}

			int unread = inbox.GetConversations ().Sum (c => c.NumUnreadMessages ());
			// Dave's two messages make at least two; the badge must not be below the inbox's sum.
			Assert.InRange (unread, 2, badges [self]);
			inbox.ResetBadgeCounterAsync (unread).Wait ();
			Assert.Equal (unread, badges [self]);
			inbox.ResetBadgeCounterAsync (0).Wait ();
			Assert.Equal (0, badges [self]);
		}

		[Fact]
		public void MessagesKeepTheServersOrderAndARepeatIsDropped ()
		{
			var inbox = Inbox ();
			var conv = inbox.CreatePrivateConversation (Person ("dave@acme.example"));
			var sent = new[] { "one", "two", "three" }.Select (t => inbox.SendMessage (conv, t)).ToList ();
			Until (() => sent.All (m => inbox.GetCachedMessage (conv, m.Id) != null), () => "echoes");
			// The last three cached messages must be in the order they were sent, with strictly
			// rising send dates.
			var cached = inbox.GetCachedMessages (conv).TakeLast (3).ToList ();
			Assert.Equal (sent.Select (m => m.Id), cached.Select (m => m.Id));
			Assert.True (cached [0].DateSent < cached [1].DateSent && cached [1].DateSent < cached [2].DateSent);

			// The last one once more, as a resend would bring it, and the server's page again.
			var stored = App.Backend.Store.Conversations.First (c => c.Id == conv.Id).Messages;
			// Counts taken before the repeat, to show that it adds nothing.
			int count = stored.Count, messageCount = inbox.GetConversation (conv.Id).MessageCount;
			// Sent through the messaging service directly, outside the inbox, with the exact
			// payload the server already holds.
			AppServices.InstantMessagingService.Send (conv.GetEndPoint (), new InstantMessage { Payload = stored.Last ().ToJsonString () });
			// Sent after the repeat, so once its echo has arrived the repeat ahead of it has been
			// handled.
			var four = inbox.SendMessage (conv, "four");
			Until (() => inbox.GetCachedMessage (conv, four.Id) != null, () => "four");
			Assert.Equal ("four", inbox.GetMessagesAsync (conv, 10).Result.Last ().GetText ());
			// One more, for "four"; the repeated message was dropped.
			Assert.Equal (count + 1, inbox.GetCachedMessages (conv).Count);
			Assert.Equal (messageCount + 1, inbox.GetConversation (conv.Id).MessageCount);
		}

		[Fact]
		public void AReceiptIsReportedOnceAndTheNextKnowsThePreviousOne ()
		{
			var inbox = Inbox ();
			var bobId = Person ("bob@acme.example").Id;
			var conv = inbox.CreatePrivateConversation (Person ("bob@acme.example"));
			var reads = new List<ConversationMessageReadEventArgs> ();
			// Bob's receipts (opening the chat sends one of Alice's own).
			Func<ChatViewModel> open = () => {
				var chat = new ChatViewModel (conv);
				// Only Bob's receipts are kept; Alice's own receipt from opening the chat is left
				// out.
				chat.NewMessageRead += (s, e) => { lock (reads) if (e.NewReadReceipt.EmployeeId == bobId) reads.Add (e); };
				chat.Init ();
				return chat;
			};
			var first = open ();
			using (var bob = new Peer ("bob@acme.example")) {
				bob.Do ("chatwith alice@acme.example");
				var one = inbox.SendMessage (conv, "one");
				bob.Do ($"received {conv.Id} one");
				bob.Do ("read " + conv.Id);
				Until (() => { lock (reads) return reads.Count == 1; }, () => "receipt one");
				Assert.Equal (one.Id, reads [0].NewReadReceipt.MessageId);

				// Opened again: the server hands the same receipt back, which is no news.
				first.DeInit ();
				var second = open ();
				// This load brings back Bob's receipt for "one".
				second.LoadMostRecentMessagesFromServerAndStoreInLocalCache ().Wait ();
				var before = second.GetCurrentReadReceiptsSafely ();
				var two = inbox.SendMessage (conv, "two");
				bob.Do ($"received {conv.Id} two");
				bob.Do ("read " + conv.Id);
				// Exactly two: the receipt for "one" handed back by the server is not reported
				// again.
				Until (() => { lock (reads) return reads.Count == 2; }, () => "receipt two");
				Assert.Equal (two.Id, reads [1].NewReadReceipt.MessageId);
				Assert.Equal (one.Id, reads [1].PreviousReadReceipt.MessageId);
				Assert.Equal (one.Id, before [bobId.ToString ()].MessageId);
			}
		}

		[Fact]
		public void ALostLinkIsRetriedAtOnceThenAfterOneTwoAndFourSeconds ()
		{
			Inbox ();
			var self = AppServices.DirectoryService.GetSelf ();
			// Client IDs start with company and employee ID, so only this app's connections are
			// counted.
			var prefix = $"{self.CompanyId}-{self.Id}-";
			var broker = App.Backend.Mqtt;
			var attempts = new List<DateTime> ();
			bool refuse = true;
			Func<ValidatingConnectionEventArgs, Task> gate = e => {
				if (e.ClientId.StartsWith (prefix)) {
					lock (attempts)
						attempts.Add (DateTime.UtcNow);
					if (refuse)
						e.ReasonCode = MqttConnectReasonCode.ServerUnavailable;
				}
				return Task.CompletedTask;
			};
			// Drops the link and waits for three refused attempts; the fourth is let in.
			Action dropAndRefuseThrice = () => {
				// Only this app's clients are dropped; the peers stay connected.
				foreach (var client in broker.GetClientsAsync ().Result.Where (c => c.Id.StartsWith (prefix)))
					client.DisconnectAsync (new MqttServerClientDisconnectOptions ()).Wait ();
				// Three refused attempts come at once, then after one and two seconds, about three
				// seconds in all.
				Until (() => { lock (attempts) return attempts.Count == 3; }, () => "three refused", 6000);
				// The fourth attempt, four seconds later, is let in.
				refuse = false;
			};
			broker.ValidatingConnectionAsync += gate;
			try {
				dropAndRefuseThrice ();
				Until (() => AppServices.InstantMessagingService.CurrentState == InstantMessagingServiceState.Online, () => "back", 8000);
				// Four attempts give three gaps: one, two and four seconds.
				var gaps = attempts.Zip (attempts.Skip (1), (a, b) => (b - a).TotalSeconds).ToList ();
				Assert.Equal (3, gaps.Count);
				// Never early; a loaded machine may add up to a second and a half to each attempt.
				Assert.InRange (gaps [0], 0.9, 2.4);
				Assert.InRange (gaps [1], 1.9, 3.4);
				Assert.InRange (gaps [2], 3.9, 5.4);

				// A retry pending at sign-out dies with that service: it does not come back to knock
				// the next sign-in's service (same client ID) off the broker.
				(refuse, attempts) = (true, new List<DateTime> ());
				dropAndRefuseThrice ();
				AppServices.Logout ();
				Inbox ();
				int online = attempts.Count;
				// Five seconds is longer than the four-second retry gap.
				Thread.Sleep (5000);
				lock (attempts)
					Assert.Equal (online, attempts.Count);
			} finally {
				broker.ValidatingConnectionAsync -= gate;
			}
		}

		[Fact]
		public void AMessageToAPhoneInTheBackgroundArrivesAsAPushWhoseNotificationOpensTheChat ()
		{
			var vera = Phones.NewDataFolder ();
			Phones.Run (vera, "--account vera@acme.example", "tap googleAccountsList 0", "wait 1500", "tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button", "tap inbox_action_chat", "type search_src_text bob",
				"tap contact_search_list 0", "tap contact_search_list_done_btn", "wait 1000", "type new_chat_text Hello", "tap chatsend_button", "wait 1000");
			// Bob's phone runs alongside Vera's; it goes home to the background and waits twelve
			// seconds for the push.
			var bob = Task.Run (() => Phones.Run (Phones.NewDataFolder (), "--account bob@acme.example", "tap googleAccountsList 0", "wait 1500",
				"tap Nux_Welcome_Button", "tap Nux_Invite_Skip_Button", "home", "wait 12000", "notification 2637", "wait 1000"));
			var store = Phones.Backend.Store;
			// Vera must send only after Bob's phone has registered a push token.
			Until (() => { lock (store) return store.Users.Any (u => u.Email == "bob@acme.example" && store.PushTokens.ContainsKey (u.Id)); }, () => "bob's push token", 20000);
			// The same data folder, so Vera is still signed in.
			Phones.Run (vera, "", "tap mainListView 0", "type new_chat_text are you free at 3?", "tap chatsend_button", "wait 1000");

			// The push reaches bob on another screen (the onboarding) or in the background.
			Assert.Contains ("notification 2637: vera messaged you: vera: are you free at 3?", bob.Result);
			Assert.StartsWith ("== ChatActivity", Phones.LastScreen (bob.Result));
			Assert.Contains ("chat_title TextView \"vera\"", Phones.LastScreen (bob.Result));
		}
	}
}
