using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxveZa;
using MQTTnet;
using MQTTnet.Server;
using Quavotix.ViewModels;
using Xunit;
using static Quavotix.Tests.App;

namespace Quavotix.Tests
{
	/// <summary>
	/// Voice calls and conferences: the app here as Bob, other users' apps as peers.
	/// </summary>
	public class VoipTests
	{
		static IVoipService Voip ()
		{
			App.SignIn ("bob@acme.example");
			AppServices.AppStateService.SetRunMode (AppRunMode.Foreground);
			var voip = AppServices.VoipService;
			// Tests start only once voip is Active and the inbox is Loaded, so call logs and
			// conversations have somewhere to land.
			Until (() => voip.CurrentState == VoipServiceState.Active && AppServices.InboxService.CurrentState == InboxServiceState.Loaded,
				() => $"voip active: {voip.CurrentState} {AppServices.InstantMessagingService.CurrentState}");
			return voip;
		}

		static ClEmployee Person (string email) => AppServices.DirectoryService.GetEmployeeByEmail (email);

		static Peer Callee (string email)
		{
			var p = new Peer (email);
			// The peer must report its voip as Active before it is called. Otherwise the call
			// could race the peer's own start-up.
			Assert.Equal ("Active", p.Do ("voipready"));
			return p;
		}

		// Places a call as the call screen does, and waits until the peer's side rings.
		static IVoipCall Call (IVoipService voip, Peer peer, string email)
		{
			var call = voip.StartCall (Person (email).Id);
			call.Ring ();
			// Returning only after the peer rings means the caller-side checks that follow never
			// run ahead of the peer.
			Assert.Equal ("Incoming", peer.Do ("state Incoming"));
			return call;
		}

		// A call via Quavotix, as the directory's call menu makes it: a new ad hoc room of the two,
		// whose conference this app starts.
		static VoipConferenceViewModel CallViaQuavotix (string email)
		{
			// The ad hoc room holds Bob as owner and the callee as member. The callee is also
			// passed to be saved as a group member.
			var room = new GroupManager (new ClGroup (ClGroupType.AdHoc), null);
			room.Owners.Add (AppServices.DirectoryService.GetSelf ());
			room.Members.Add (Person (email));
			room.AddAndCreateORSaveGroupMembers (new List<ClEmployee> { Person (email) }).Wait ();
			var model = new VoipConferenceViewModel (room.Group, false);
			model.Init ();
			model.JoinConferenceOutgoing (false);
			return model;
		}

		[Fact]
		public void ACallIsAnsweredHungUpAndLoggedForBoth ()
		{
			var voip = Voip ();
			using var alice = Callee ("alice@acme.example");
			var call = Call (voip, alice, "alice@acme.example");
			Until (() => call.CurrentState == VoipCallState.Ringing, () => "ringing: " + call.CurrentState);
			Assert.Equal ("Incall", alice.Do ("answer"));
			Until (() => call.CurrentState == VoipCallState.Incall, () => "in call: " + call.CurrentState);
			call.Hangup ();
			Until (() => call.CurrentState == VoipCallState.EndedLocal, () => "ended: " + call.CurrentState);
			Assert.Equal ("EndedRemote", alice.Do ("state EndedRemote"));
			Assert.Null (voip.GetCurrent ());
			// The call's log line comes into the pair's conversation at once, as a message does.
			Func<PrivateConversation> conv = () => AppServices.InboxService.GetConversations ().OfType<PrivateConversation> ().SingleOrDefault (c => c.PeerId == Person ("alice@acme.example").Id);
			// A call this short logs a duration starting "0:", as in "0:03".
			Until (() => conv ()?.LastMessage?.GetText ().StartsWith ("You called Alice, 0:") == true, () => "logged: " + conv ()?.LastMessage?.GetText ());
			// The call log is read after a refresh, so it reflects the refreshed inbox, not only
			// the line that arrived live.
			AppServices.InboxService.RefreshAsync (true).Wait ();
			Assert.Equal ("Outgoing call", AppServices.InboxService.GetVoipCallLog (conv ()).Last ().ToString ());
			// Alice's app logs the same call from her side as incoming, as the last line of its
			// log.
			Assert.StartsWith ("Incoming call, 0:", alice.Do ("calllog bob@acme.example").Split ('\n').Last ());
		}

		[Fact]
		public void ARejectedCallEndsRejected ()
		{
			var voip = Voip ();
			using var alice = Callee ("alice@acme.example");
			var call = Call (voip, alice, "alice@acme.example");
			// The callee reports EndedLocal for her own reject, while Bob's side sees
			// EndedRejected.
			Assert.Equal ("EndedLocal", alice.Do ("reject"));
			Until (() => call.CurrentState == VoipCallState.EndedRejected, () => "rejected: " + call.CurrentState);
		}

		[Fact]
		public void AnIncomingCallRingsOnTheCallScreenWhoseButtonsStillWorkOnceItHasEnded ()
		{
			Voip ();
			using var alice = Callee ("alice@acme.example");
			var phone = new Device.Phone ();
			Assert.Equal ("Ringing", alice.Do ("call bob@acme.example"));
			// The call screen is in front while Alice's call rings.
			Assert.StartsWith ("== VoipActivity", phone.Run ("screen"));
			Assert.Equal ("EndedLocal", alice.Do ("hangup"));
			// The ended call leaves the screen in start-call mode, with the action row still shown.
			Until (() => phone.Run ("screen").Contains ("start_free_call_button Button"), () => phone.Run ("screen"));
			// Both taps are collected first, and back runs before the assertion, so the screen is
			// closed even when a tap crashed.
			var output = phone.Run ("tap mute_button") + phone.Run ("tap voip_hangup_button_new");
			phone.Run ("back");
			Assert.DoesNotContain ("crash:", output);
		}

		[Fact]
		public void ASecondCallWhileInACallGetsBusy ()
		{
			var voip = Voip ();
			using var alice = Callee ("alice@acme.example");
			using var carol = Callee ("carol@acme.example");
			var call = Call (voip, alice, "alice@acme.example");
			Assert.Equal ("Incall", alice.Do ("answer"));
			// Carol's call ends busy, and Bob's current call is left untouched.
			Assert.Equal ("EndedBusy", carol.Do ("call bob@acme.example"));
			Assert.Equal (VoipCallState.Incall, call.CurrentState);
			Assert.Same (call, voip.GetCurrent ());
			call.Hangup ();
			Assert.Equal ("EndedRemote", alice.Do ("state EndedRemote"));
		}

		[Fact]
		public void AConferenceRingsTheRoomTakesBTurnsDownCAndEndsInTheInbox ()
		{
			Voip ();
			using var alice = Callee ("alice@acme.example");
			using var carol = Callee ("carol@acme.example");
			var group = AppServices.DirectoryService.GetGroups (Person ("bob@acme.example").Id).First (g => g.Name == "Sales");
			var model = new VoipConferenceViewModel (group, false);
			model.Init ();
			model.JoinConferenceOutgoing (false);
			// Bob's own leg is in the call before anyone answers: whoever starts the conference is
			// in it at once.
			Until (() => model.ActiveCall.CurrentState == VoipCallState.Incall, () => "in call: " + model.ActiveCall.CurrentState);
			Assert.Equal ("IncomingCall", alice.Do ("confring " + group.Id));
			Assert.Equal ("IncomingCall", carol.Do ("confring " + group.Id));
			Assert.Equal ("Incall", alice.Do ("confanswer"));
			// A room without an organizer is dialled into on the bridge of who started its conference.
			Assert.Equal (Person ("bob@acme.example").DinPin.ToString (), model.GetDinPin ().ToString ());
			// Someone with the PIN but no dial-in number is not on this bridge.
			Assert.False (model.GetDinPin ().IsMatch (new DinPin { PIN = model.GetDinPin ().PIN }));
			// Ringing for employee 55 does not ring employee 5.
			Assert.False (VoipConferenceRingingEndpoint.CreateForSubscribe (5).MatchesTopic ("/clem/ring/g/3/e/55"));
			Assert.Equal ("EndedLocal", carol.Do ("confleave"));
			// A missing conference or participant list gives an empty string. The expected strings
			// list Bob before Alice, so this also checks the order.
			Func<string> names = () => string.Join (",", model.ActiveCall.Conference?.CurrentParticipants?.Select (p => p.EmployeeId) ?? new int[0]);
			var both = $"{Person ("bob@acme.example").Id},{Person ("alice@acme.example").Id}";
			Until (() => names () == both, () => "participants: " + names ());
			// The running conference is one inbox row: its room's.
			AppServices.InboxService.CreateGroupConversation (group);
			Assert.Single (MessagingTests.Populate (new InboxViewModel (AppServices.DirectoryService, AppServices.InboxService, false, 0), false), e => e.GetTitle () == "Sales");
			Assert.Equal ("EndedLocal", alice.Do ("confleave"));
			Until (() => names () == $"{Person ("bob@acme.example").Id}", () => "after B left: " + names ());
			// The id is taken while the conference runs, to compare with the inbox row after it
			// has ended.
			var uid = model.ActiveCall.Conference.UniqueId;
			model.LeaveConference ();
			Until (() => model.ActiveCall.CurrentState == VoipCallState.EndedLocal, () => "ended: " + model.ActiveCall.CurrentState);
			var conv = AppServices.InboxService.CreateGroupConversation (group);
			Until (() => AppServices.InboxService.GetLastConference (conv)?.State == VoipConferenceState.Finished, () => "finished in the inbox");
			AppServices.InboxService.RefreshAsync (true).Wait ();
			// The room's inbox row shows the ended conference, with its log line as the last message.
			var row = new InboxEntry (AppServices.InboxService.GetConversation (conv.Id), AppServices.InboxService, DateTime.MinValue);
			// Comparing as a tuple makes a failure show both the id and the state text.
			Assert.Equal ((uid, "Conference Call Ended"), (row.GetVoipConference ().UniqueId, row.GetVoipConference ().StateToString ()));
			// A conference sent without invitees lists none.
			Assert.Equal ("", Newtonsoft.Json.JsonConvert.DeserializeObject<VoipConference> ("{\"id\":\"1\"}").InviteesToString ());
			Assert.StartsWith ("Conference Call, ", row.GetConversationLastMessage ().GetText ());
			// Once finished the conference no longer looks running: the room offers a new call.
			var next = new VoipConferenceViewModel (group, false);
			next.Init ();
			Assert.Equal ("Start Call", next.GetActionButtonText ());
		}

		[Fact]
		public void AConferenceInviteRingsTheInviteeAndKeepsTheRoomsMembers ()
		{
			Voip ();
			using var dave = Callee ("dave@acme.example");
			var room = new GroupManager (new ClGroup (ClGroupType.Global, false));
			// A fresh name per run keeps this room apart from rooms made by earlier runs.
			room.Group.Name = "Standup " + Guid.NewGuid ().ToString ("N");
			room.Owners.Add (AppServices.DirectoryService.GetSelf ());
			room.Members.Add (Person ("alice@acme.example"));
			room.CreateGroupAsync ().Wait ();
			// The new room's conversation comes with it into the inbox.
			Until (() => AppServices.InboxService.GetConversations ().OfType<GroupConversation> ().Any (c => c.GroupId == room.Group.Id), () => "room's conversation");
			var model = new VoipConferenceViewModel (room.Group, false);
			model.Init ();
			model.JoinConferenceOutgoing (false);
			Until (() => model.ActiveCall.CurrentState == VoipCallState.Incall, () => "in call: " + model.ActiveCall.CurrentState);
			// As the conference screen's Invite does: only the new person is passed.
			model.AddParticipants (new List<ClEmployee> { Person ("dave@acme.example") }, true, null).Wait ();
			// Both lists are sorted, so the comparison does not depend on the order the directory
			// returns.
			var members = AppServices.DirectoryService.GetGroupMembers (model.Group).Select (m => m.EmployeeId).OrderBy (id => id);
			Assert.Equal (new[] { "alice", "bob", "dave" }.Select (n => Person (n + "@acme.example").Id).OrderBy (id => id), members);
			// Ringing follows the invite asynchronously, so this polls rather than asserting once.
			Until (() => dave.Do ("confring " + room.Group.Id) == "IncomingCall", () => "dave is rung");
			Assert.Equal ("Incall", dave.Do ("confanswer"));
			// The two are Bob and Dave. Alice is a member, but no peer app runs for her, so she
			// never joins.
			Until (() => model.ActiveCall.Conference.CurrentParticipants.Count == 2, () => "participants: " + model.ActiveCall.Conference.CurrentParticipants.Count);
			Assert.Equal ("EndedLocal", dave.Do ("confleave"));
			model.LeaveConference ();
			var conv = AppServices.InboxService.CreateGroupConversation (model.Group);
			Until (() => AppServices.InboxService.GetLastConference (conv)?.State == VoipConferenceState.Finished, () => "finished");
		}

		[Fact]
		public void ACallViaQuavotixEndsForBothWhenOneHangsUpOrTheCalleeRejects ()
		{
			Voip ();
			using var alice = Callee ("alice@acme.example");
			var model = CallViaQuavotix ("alice@acme.example");
			Assert.Equal ("IncomingCall", alice.Do ("confring " + model.Group.Id));
			Assert.Equal ("Incall", alice.Do ("confanswer"));
			Assert.Equal ("EndedLocal", alice.Do ("confleave"));
			// With only two people in the room, the call ends for Bob when Alice leaves. Compare
			// the three-person case below, which goes on.
			Until (() => model.ActiveCall.CurrentState == VoipCallState.EndedRemote, () => "ended: " + model.ActiveCall.CurrentState);
			var conv = AppServices.InboxService.CreateGroupConversation (model.Group);
			Until (() => AppServices.InboxService.GetLastConference (conv)?.State == VoipConferenceState.Finished, () => "finished in the inbox");
			// A two-person room's conference is logged as "Call Ended", not "Conference Call
			// Ended".
			Assert.Equal ("Call Ended", AppServices.InboxService.GetLastConference (conv).StateToString ());
			// Called again, she turns it down.
			model.JoinConferenceOutgoing (false);
			Assert.Equal ("IncomingCall", alice.Do ("confring " + model.Group.Id));
			// Leaving while still ringing counts as turning the call down, so Bob's side ends
			// rejected.
			Assert.Equal ("EndedLocal", alice.Do ("confleave"));
			Until (() => model.ActiveCall.CurrentState == VoipCallState.EndedRejected, () => "rejected: " + model.ActiveCall.CurrentState);
		}

		[Fact]
		public void AnInviteIntoACallViaQuavotixRingsTheInviteeInAndTheCallGoesOnWithoutTheFirstToLeave ()
		{
			Voip ();
			using var alice = Callee ("alice@acme.example");
			using var carol = Callee ("carol@acme.example");
			var model = CallViaQuavotix ("alice@acme.example");
			Assert.Equal ("IncomingCall", alice.Do ("confring " + model.Group.Id));
			Assert.Equal ("Incall", alice.Do ("confanswer"));
			// As the conference screen's Invite does.
			model.AddParticipants (new List<ClEmployee> { Person ("carol@acme.example") }, true, null).Wait ();
			Assert.True (new GroupManager (model.Group).IsMember (Person ("carol@acme.example")));
			Assert.Equal ("IncomingCall", carol.Do ("confring " + model.Group.Id));
			Assert.Equal ("Incall", carol.Do ("confanswer"));
			Func<int> count = () => model.ActiveCall.Conference.CurrentParticipants.Count;
			// The three are Bob, Alice and Carol.
			Until (() => count () == 3, () => "participants: " + count ());
			// Three make a conference, which goes on when one leaves.
			Assert.Equal ("EndedLocal", alice.Do ("confleave"));
			Until (() => count () == 2, () => "participants: " + count ());
			Assert.Equal (VoipCallState.Incall, model.ActiveCall.CurrentState);
			Assert.Equal ("EndedLocal", carol.Do ("confleave"));
			model.LeaveConference ();
			// Once it has ended, an invite is refused, and the screen hears of it.
			Until (() => model.ActiveCall.Conference.State == VoipConferenceState.Finished, () => "finished");
			// Wait wraps the failure in an AggregateException, so any exception type is accepted.
			Assert.ThrowsAny<Exception> (() => model.AddParticipants (new List<ClEmployee> { Person ("dave@acme.example") }, true, null).Wait ());
		}

		[Fact]
		public void SignalsAreResentUntilAckedWithTheirNumberAndAByeStopsTheResending ()
		{
			var voip = Voip ();
			var seen = new List<string> ();
			Func<InterceptingPublishEventArgs, Task> watch = e => {
				if (e.ApplicationMessage.Topic.StartsWith ("/clem/voip/e/" + Person ("bob@acme.example").Id + "/"))
					lock (seen)
						seen.Add (e.ApplicationMessage.ConvertPayloadToString ());
				return Task.CompletedTask;
			};
			// The message type is matched as the JSON text "type":"name", for example
			// "type":"offer".
			Func<string, int> count = type => { lock (seen) return seen.Count (m => m.Contains ($"\"type\":\"{type}\"")); };
			App.Backend.Mqtt.InterceptingPublishAsync += watch;
			try {
				// Nobody is signed in as Dave, so nothing acks: the offer goes again every 2 s, as seq 0.
				var call = voip.StartCall (Person ("dave@acme.example").Id);
				Until (() => count ("offer") >= 3, () => "offers: " + count ("offer"));
				lock (seen)
					Assert.All (seen.Where (m => m.Contains ("\"offer\"")), m => Assert.Contains ("\"seq\":0,", m));
				// With nobody to receive the offer, the call never gets past Routing.
				Assert.Equal (VoipCallState.Routing, call.CurrentState);
				call.Hangup ();
				Until (() => count ("bye") == 1, () => "bye");
				int offers = count ("offer");
				// 2500 ms is longer than the 2 s resend interval, so if the bye had not stopped
				// the resending, at least one more offer would be counted here.
				Thread.Sleep (2500);
				Assert.Equal (offers, count ("offer"));

				// Alice's app acks the offer, so it goes once.
				using var alice = Callee ("alice@acme.example");
				// The list is cleared so that the counts below cover only the call to Alice.
				lock (seen)
					seen.Clear ();
				call = Call (voip, alice, "alice@acme.example");
				// Without the ack a resend would come at 2 s. By 2.5 s there would be two offers,
				// so exactly one shows that the ack stopped the resending.
				Thread.Sleep (2500);
				Assert.Equal (1, count ("offer"));
				call.Hangup ();
			} finally {
				// The handler is removed in finally, so a failed assertion does not leave the
				// broker still feeding this list.
				App.Backend.Mqtt.InterceptingPublishAsync -= watch;
			}
		}
	}
}
