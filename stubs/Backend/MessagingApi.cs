// The replacement backend (a stand-in for the product's server). This file holds the inbox,
// conversation, message and key endpoints, and the broker's side of chat: it checks each client's
// credentials, stores every chat message and read receipt and hands messages on to each
// participant's own topic (the author's copy confirms delivery).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Quavotix.Backend
{
	public sealed partial class BackendServer
	{
		const string ConvTopic = "/clem/conv/", ReceiptTopic = "/clem/rr/conv/";

		partial void MapMessaging ()
		{
			Mqtt.ValidatingConnectionAsync += ValidateClient;
			Mqtt.InterceptingPublishAsync += InterceptPublish;

			web.MapGet ("/v2/inbox", (HttpContext c) => {
				var eid = RequireUser (c).Employee.Id;
				return Ok (new {
					conversations = Store.ConversationsOf (eid).Select (x => Store.ConversationDict (x, eid)),
					conferences = Store.ConferencesOf (eid),
					records = Store.CallRecordsOf (eid),
				});
			});

			web.MapPost ("/v1/conversations", async (HttpContext c) => {
				var self = RequireUser (c).Employee;
				var body = await Body (c);
				int groupId = Int (body, "group_id"), peerId = Int (body, "peer_id");
				if (groupId != 0) {
					Group g;
					lock (Store)
						g = Store.Groups.FirstOrDefault (x => x.Id == groupId);
					if (g == null)
						throw new ClemError ("CLEM_GROUPS_NOT_FOUND");
					if (g.MemberFor (self.Id) == null)
						throw new ClemError ("CLEM_GROUPS_NOT_MEMBER");
				} else if (peerId == self.Id || !Store.Employees.Any (e => e.Id == peerId)) {
					throw new ClemError ("CLEM_INVALID_PARAMETERS");
				}
				var conv = Store.OpenConversation (self, peerId, groupId);
				return Ok (new { conversation = Store.ConversationDict (conv, self.Id) });
			});

			web.MapPost ("/v1/conversations/dateread/{cid}", async (HttpContext c, string cid) => {
				var (conv, eid) = Conv (c, cid);
				var date = Date (await Body (c), "date_read");
				var r = Store.ReaderOf (conv, eid);
				lock (Store)
					r.DateRead = date;
				return Ok (Store.ReaderInfo (conv, eid));
			});

			web.MapPost ("/v1/conversations/datehidden/{cid}", async (HttpContext c, string cid) => {
				var (conv, eid) = Conv (c, cid);
				var date = Date (await Body (c), "date_hidden");
				lock (Store)
					Store.ReaderOf (conv, eid).DateHidden = date;
				return Ok (date.ToString ("o", CultureInfo.InvariantCulture));
			});

			web.MapPost ("/v1/conversations/reset_badge", async (HttpContext c) => {
				var eid = RequireUser (c).Employee.Id;
				var count = Int (await Body (c), "count");
				lock (Store)
					Store.Badges[eid] = count;
				return Ok (null);
			});

			web.MapPost ("/v1/voiplog/dateseen", async (HttpContext c) => {
				var eid = RequireUser (c).Employee.Id;
				var date = Date (await Body (c), "date_seen");
				lock (Store)
					Store.VoipLogSeen[eid] = date;
				return Ok (null);
			});

			web.MapGet ("/v1/messages/{cid}", (HttpContext c, string cid) => {
				var (conv, _) = Conv (c, cid);
				var q = c.Request.Query;
				int num = int.TryParse (q["num"], out var n) && n > 0 ? n : 100;
				var messages = Store.Messages (conv, num, QueryDate (q["before_date"]), QueryDate (q["after_date"]));
				return Ok (new { messages, receipts = q["receipts"] == "f" ? new JsonObject[0] : Store.Receipts (conv).ToArray () });
			});

			// A conversation's key, for its participants only.
			web.MapGet ("/v1/keys/{kid}", (HttpContext c, string kid) => {
				var eid = RequireUser (c).Employee.Id;
				var conv = Store.ConversationsOf (eid).FirstOrDefault (x => x.KeyId == kid) ?? throw new ClemError ("CLEM_INVALID_PARAMETERS");
				return Ok (new { kid, key = Convert.ToBase64String (conv.Key) });
			});
		}

		(Conversation, int) Conv (HttpContext c, string cid)
		{
			var eid = RequireUser (c).Employee.Id;
			return (Store.ConversationFor (cid, eid) ?? throw new ClemError ("CLEM_INVALID_PARAMETERS"), eid);
		}

		static int Int (JsonElement body, string name) =>
			body.ValueKind == JsonValueKind.Object && body.TryGetProperty (name, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32 () : 0;

		static DateTime Date (JsonElement body, string name) =>
			DateTime.Parse (Str (body, name), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

		static DateTime? QueryDate (string s) =>
			string.IsNullOrEmpty (s) ? null : DateTime.Parse (s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);

		// The app connects as user "{userId}-{companyId}-{employeeId}" with password
		// "{deviceId}|{sessionToken}" and client id "{companyId}-{employeeId}-{deviceId}" (cut to 23).
		Task ValidateClient (ValidatingConnectionEventArgs e)
		{
			var token = e.Password?.Split ('|').Last ();
			var user = Store.UserByToken (token);
			var emp = user?.Employee;
			if (emp == null || e.UserName != $"{user.Id}-{emp.CompanyId}-{emp.Id}" || !e.ClientId.StartsWith ($"{emp.CompanyId}-{emp.Id}-"))
				e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
			else
				e.SessionItems["employee"] = emp;
			return Task.CompletedTask;
		}

		// Chat messages are stored and handed on to each participant's client topic instead of
		// the conversation topic; receipts are stored and relayed as they are.
		async Task InterceptPublish (InterceptingPublishEventArgs e)
		{
			var topic = e.ApplicationMessage.Topic;
			bool chat = topic.StartsWith (ConvTopic), receipt = topic.StartsWith (ReceiptTopic);
			if (!chat && !receipt)
				return;
			var emp = e.SessionItems?["employee"] as Employee;
			var conv = emp == null ? null : Store.ConversationFor (topic.Substring (topic.LastIndexOf ('/') + 1), emp.Id);
			JsonObject json = null;
			try {
				json = JsonNode.Parse (e.ApplicationMessage.ConvertPayloadToString ()) as JsonObject;
			} catch (JsonException) {
			}
			if (conv == null || json == null || receipt && !Store.AddReceipt (conv, emp.Id, json)) {
				e.ProcessPublish = false;
				return;
			}
			if (receipt)
				return;
			e.ProcessPublish = false;
			var m = Store.AddMessage (conv, emp, json);
			if (m != null) {
				await Deliver (conv, m);
				Push (conv, emp, m);
			}
		}

		// A stored message goes to each participant's client topic.
		async Task Deliver (Conversation conv, JsonObject m)
		{
			var payload = m.ToJsonString ();
			foreach (var eid in Store.Participants (conv).ToList ())
				await Inject ($"/clem/client/{eid}/conv/{conv.Id}", payload);
		}
	}
}
