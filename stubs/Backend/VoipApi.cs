// The replacement backend (a stand-in for the product's server). This file holds the voice-call
// side: the broker relays one-to-one call signalling as it is and logs each call from it; the
// conference bridge answers the group media offers (the stand-in mixes no media), tracks who is
// in each room's conference, rings the room's members and tells them of the conference.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MQTTnet;
using MQTTnet.Server;

namespace Quavotix.Backend
{
	public sealed partial class BackendServer
	{
		static readonly Regex VoipTopic = new (@"^/clem/voip/e/(\d+)/([eg])/(\d+)$"), RingReply = new (@"^/clem/ring/e/(\d+)/g/(\d+)$");
		// The bridge's next sequence number for each group offer it answered.
		readonly Dictionary<string, int> bridgeSeq = new ();

		partial void MapVoip ()
		{
			Mqtt.InterceptingPublishAsync += InterceptVoip;

			web.MapGet ("/v1/conferences/uid/{uid}", (HttpContext c, string uid) => {
				RequireUser (c);
				return Ok (new { conference = Store.ConferenceDict (Store.ConferenceByUid (uid) ?? throw new ClemError ("CLEM_INVALID_PARAMETERS")) });
			});

			web.MapPost ("/v1/conferences/hangup", async (HttpContext c) => {
				var eid = RequireUser (c).Employee.Id;
				var conf = Store.ConferenceByUid (Str (await Body (c), "conf_uid")) ?? throw new ClemError ("CLEM_INVALID_PARAMETERS");
				await Leave (conf, eid);
				return Ok (null);
			});

			// Asks more people into the room's running conference: they are rung.
			web.MapPost ("/v1/invite/conf", async (HttpContext c) => {
				var eid = RequireUser (c).Employee.Id;
				var body = await Body (c);
				var conf = Store.RunningConference (Int (body, "group_id")) ?? throw new ClemError ("CLEM_INVALID_PARAMETERS");
				var ids = body.TryGetProperty ("employee_ids", out var v) && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray ().Select (x => x.GetInt32 ()).ToList () : new List<int> ();
				var audience = new List<int> ();
				lock (Store) {
					ids = ids.Where (id => id != eid && Store.Employees.Any (e => e.Id == id) && !conf.Current.Contains (id)).ToList ();
					// An ad hoc room's members change only this way: the invitees join it, so that they
					// can open and join its conference, and their apps learn of the room before it rings.
					var g = Store.Groups.First (x => x.Id == conf.GroupId);
					if (g.MemberFor (eid) == null)
						throw new ClemError ("CLEM_GROUPS_NOT_MEMBER");
					if (g.GroupType == Group.AdHoc && ids.Count > 0) {
						foreach (var id in ids)
							Store.AddMember (g, id, Member.Regular);
						audience = Audience (g);
					}
				}
				Publish (eid, GroupType, conf.GroupId, Update, audience);
				await Ring (conf, ids, "INITIATE");
				await ConferenceEvent (conf, "Updated");
				return Ok (null);
			});
		}

		async Task InterceptVoip (InterceptingPublishEventArgs e)
		{
			var topic = e.ApplicationMessage.Topic;
			Match m = VoipTopic.Match (topic), r = RingReply.Match (topic);
			if (!m.Success && !r.Success)
				return;
			var emp = e.SessionItems?["employee"] as Employee;
			JsonObject msg = null;
			try {
				msg = JsonNode.Parse (e.ApplicationMessage.ConvertPayloadToString ()) as JsonObject;
			} catch (JsonException) {
			}
			int sender = int.Parse ((m.Success ? m : r).Groups[1].Value);
			if (emp == null || emp.Id != sender || msg == null) {
				e.ProcessPublish = false;
				return;
			}
			if (r.Success)
				await RingResponse (sender, (string) msg["conf_uid"], (string) msg["response_type"]);
			else if (m.Groups[2].Value == "e")
				await LogCall (sender, int.Parse (m.Groups[3].Value), msg);
			else {
				e.ProcessPublish = false;
				await Bridge (sender, int.Parse (m.Groups[3].Value), msg);
			}
		}

		// Each one-to-one call is logged from its offer, answer and bye; its end is a call log line
		// (a Conf_Log message, 32, from the caller) in the pair's chat, delivered to both.
		async Task LogCall (int sender, int peer, JsonObject msg)
		{
			string id = (string) msg["offerid"], type = (string) msg["type"];
			CallRecord ended = null;
			lock (Store) {
				var rec = Store.CallRecords.FirstOrDefault (x => x.CallId == id);
				if (rec == null && type == "offer") {
					Store.CallRecords.Add (new CallRecord { CallId = id, Caller = sender, Callee = peer, Start = DateTime.UtcNow });
					// The pair's conversation carries the call's row in both inboxes.
					Store.OpenConversation (Store.EmployeeById (sender), peer, 0);
				}
				else if (rec != null && type == "answer")
					rec.Answered ??= DateTime.UtcNow;
				else if (rec != null && type == "bye" && rec.Ended == null)
					(ended = rec).Ended = DateTime.UtcNow;
			}
			if (ended == null)
				return;
			var caller = Store.EmployeeById (ended.Caller);
			var conv = Store.OpenConversation (caller, ended.Callee, 0);
			await Deliver (conv, Store.AddMessage (conv, caller, new JsonObject { ["id"] = Store.Token (), ["f"] = 32, ["v"] = 1,
				["p"] = new JsonObject { ["uid"] = ended.CallId, ["st"] = ended.Answered ?? ended.Ended, ["et"] = ended.Ended } }));
		}

		// The bridge's side of a group call: every message is acked; an offer is answered and joins
		// the conference named in it, or the room's running one, or starts one; a bye leaves it.
		async Task Bridge (int eid, int gid, JsonObject msg)
		{
			string type = (string) msg["type"], offerId = (string) msg["offerid"];
			if (type == "ack" || offerId == null)
				return;
			await SendSignal (gid, eid, new JsonObject { ["seq"] = (int) msg["seq"], ["offerid"] = offerId, ["type"] = "ack" });
			Conference conf;
			lock (Store)
				conf = Store.Conferences.FirstOrDefault (c => c.Offers.ContainsValue (offerId));
			if (type == "bye" && conf != null) {
				await Leave (conf, eid);
			} else if (type == "offer" && conf == null) {
				var uid = (string) msg["conf_uid"];
				conf = uid != null ? Store.ConferenceByUid (uid) : Store.RunningConference (gid);
				Group g;
				lock (Store)
					g = Store.Groups.FirstOrDefault (x => x.Id == gid);
				if (g?.MemberFor (eid) == null || conf != null && (conf.State != "Started" || conf.GroupId != gid)) {
					await SendSignal (gid, eid, new JsonObject { ["offerid"] = offerId, ["type"] = "bye", ["reason"] = "unknown-session" });
					return;
				}
				bool started = conf == null;
				lock (Store) {
					if (started) {
						conf = new Conference { Uid = Store.Token (), Id = Store.NewId (), GroupId = gid, AuthorId = eid, StartTime = DateTime.UtcNow };
						conf.Invitees.AddRange (g.Members.Select (x => x.EmployeeId).Where (x => x != eid));
						Store.Conferences.Add (conf);
					}
					conf.Current.Add (eid);
					if (!conf.All.Contains (eid))
						conf.All.Add (eid);
					conf.Offers[eid] = offerId;
					conf.Ringing.Remove (eid);
					if (conf.Current.Count > 1)
						conf.ConnectTime ??= DateTime.UtcNow;
				}
				await SendSignal (gid, eid, new JsonObject {
					["offerid"] = offerId, ["answerid"] = Guid.NewGuid ().ToString (), ["type"] = "answer", ["sdp"] = AnswerSdp ((string) msg["sdp"]) });
				if (started)
					await Ring (conf, conf.Invitees, "INITIATE");
				await ConferenceEvent (conf, started ? "Started" : "Updated");
			}
		}

		// Answers with the offered audio payloads and one host candidate; nothing is sent to it.
		static string AnswerSdp (string offer)
		{
			var m = Regex.Match (offer ?? "", @"^m=audio \d+ [A-Z/]+ ([0-9 ]+)", RegexOptions.Multiline);
			var rtpmaps = Regex.Matches (offer ?? "", @"^a=rtpmap:[^\r\n]*", RegexOptions.Multiline).Select (x => x.Value);
			return string.Join ("\r\n", new[] {
				"v=0", $"o=- {Random.Shared.NextInt64 ()} 2 IN IP4 127.0.0.1", "s=-", "t=0 0",
				"m=audio 9 RTP/SAVPF " + (m.Success ? m.Groups[1].Value.Trim () : "0"), "c=IN IP4 127.0.0.1",
				"a=mid:audio", "a=sendrecv", "a=rtcp-mux" }.Concat (rtpmaps)
				.Append ("a=candidate:1 1 udp 2122260223 127.0.0.1 40000 typ host generation 0")) + "\r\n";
		}

		// The bridge numbers its own messages per offer from 0; the stand-in sends each once.
		Task SendSignal (int gid, int eid, JsonObject msg)
		{
			if ((string) msg["type"] != "ack")
				lock (bridgeSeq) {
					var id = (string) msg["offerid"];
					bridgeSeq.TryGetValue (id, out int seq);
					msg["seq"] = seq;
					bridgeSeq[id] = seq + 1;
				}
			msg["v"] = 1;
			return Publish ($"/clem/voip/g/{gid}/e/{eid}", msg);
		}

		// Someone leaves; the conference finishes when nobody is left, or when one side of a call hangs up.
		async Task Leave (Conference conf, int eid)
		{
			bool finish;
			lock (Store) {
				if (!conf.Current.Remove (eid))
					return;
				conf.Offers.Remove (eid);
				finish = conf.Current.Count == 0 || Store.IsCall (conf);
			}
			if (finish)
				await Finish (conf, "hangup");
			else
				await ConferenceEvent (conf, "Updated");
		}

		// The bridge hangs up on whoever is still in (the reason tells their apps why), the ringing
		// stops, and the room's chat logs the conference.
		async Task Finish (Conference conf, string reason)
		{
			List<int> ringing;
			List<KeyValuePair<int, string>> offers;
			lock (Store) {
				if (conf.State != "Started")
					return;
				conf.State = "Finished";
				conf.EndTime = DateTime.UtcNow;
				ringing = conf.Ringing.ToList ();
				conf.Ringing.Clear ();
				offers = conf.Offers.ToList ();
				conf.Offers.Clear ();
				conf.Current.Clear ();
			}
			foreach (var o in offers)
				await SendSignal (conf.GroupId, o.Key, new JsonObject { ["offerid"] = o.Value, ["type"] = "bye", ["reason"] = reason });
			await Ring (conf, ringing, "CANCEL");
			await ConferenceLog (conf);
			await ConferenceEvent (conf, "Finished");
		}

		// The finished conference's line in the room's chat: a Conf_Log message (32) from its author.
		async Task ConferenceLog (Conference conf)
		{
			var author = Store.EmployeeById (conf.AuthorId);
			var conv = Store.OpenConversation (author, 0, conf.GroupId);
			await Deliver (conv, Store.AddMessage (conv, author, new JsonObject { ["id"] = Store.Token (), ["f"] = 32, ["v"] = 1,
				["p"] = new JsonObject { ["uid"] = conf.Uid, ["st"] = conf.StartTime, ["et"] = conf.EndTime } }));
		}

		async Task RingResponse (int eid, string uid, string response)
		{
			var conf = Store.ConferenceByUid (uid);
			if (conf == null)
				return;
			bool changed;
			lock (Store)
				changed = conf.Ringing.Remove (eid);
			// An accept is followed by the member's media offer, which reports the join. A call
			// ends when the callee turns it down.
			if (changed && Store.IsCall (conf) && (response == "Reject" || response == "Busy"))
				await Finish (conf, response.ToLowerInvariant ());
			else if (changed && response != "Accept")
				await ConferenceEvent (conf, "Updated");
		}

		async Task Ring (Conference conf, IEnumerable<int> eids, string command)
		{
			var ids = eids.ToList ();
			lock (Store)
				foreach (var id in ids)
					if (command == "INITIATE") {
						conf.Ringing.Add (id);
						if (!conf.Invitees.Contains (id))
							conf.Invitees.Add (id);
					}
			var payload = new JsonObject { ["command"] = command, ["type"] = command == "INITIATE" ? "Started" : "Finished", ["conf"] = Store.ConferenceDict (conf) };
			foreach (var id in ids)
				await Publish ($"/clem/ring/g/{conf.GroupId}/e/{id}", payload);
		}

		// Tells every member of the room.
		async Task ConferenceEvent (Conference conf, string type)
		{
			var payload = new JsonObject { ["type"] = type, ["conf"] = Store.ConferenceDict (conf) };
			List<int> members;
			lock (Store)
				members = Store.Groups.FirstOrDefault (g => g.Id == conf.GroupId)?.Members.Select (x => x.EmployeeId).ToList () ?? new List<int> ();
			foreach (var id in members)
				await Publish ($"/clem/client/{id}/conf/g/{conf.GroupId}", payload);
		}

		Task Publish (string topic, JsonObject payload) => Inject (topic, payload.ToJsonString ());
	}
}
