// The replacement backend (a stand-in for the product's server): it keeps everything in memory.
// This file holds the conversations, their messages, read receipts and per-user reader state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace Quavotix.Backend
{
	public class Conversation
	{
		public const int Private = 1, Group = 2;
		public string Id, KeyId;
		public byte[] Key;
		public int Type, CompanyId, GroupId;
		public int[] Pair;
		public DateTime DateCreated;
		// In date order; each as the app's message dict ("id", "f", "ds", "aid", "ae", "v", "p", "r", "cid").
		public readonly List<JsonObject> Messages = new ();
		public readonly Dictionary<int, Reader> Readers = new ();

		public static DateTime DateSent (JsonObject m) => (DateTime) m["ds"];
	}

	// One participant's state in a conversation.
	public class Reader
	{
		public DateTime DateRead, DateHidden;
		public JsonObject Receipt;
	}

	public partial class Store
	{
		public readonly List<Conversation> Conversations = new ();
		public readonly Dictionary<int, int> Badges = new ();
		public readonly Dictionary<int, DateTime> VoipLogSeen = new ();

		// The room's members for a group conversation, the pair for a private one.
		public IEnumerable<int> Participants (Conversation c)
		{
			lock (this)
				return c.Type == Conversation.Private ? c.Pair
					: Groups.FirstOrDefault (g => g.Id == c.GroupId)?.Members.Select (m => m.EmployeeId).ToList () ?? new List<int> ();
		}

		// The conversation when this employee takes part in it, otherwise null.
		public Conversation ConversationFor (string id, int employeeId)
		{
			lock (this) {
				var c = Conversations.FirstOrDefault (x => x.Id == id);
				return c != null && Participants (c).Contains (employeeId) ? c : null;
			}
		}

		public List<Conversation> ConversationsOf (int employeeId)
		{
			lock (this)
				return Conversations.Where (c => Participants (c).Contains (employeeId)).ToList ();
		}

		// One per pair and one per group: an existing conversation is returned.
		public Conversation OpenConversation (Employee self, int peerId, int groupId)
		{
			lock (this) {
				var c = groupId != 0
					? Conversations.FirstOrDefault (x => x.Type == Conversation.Group && x.GroupId == groupId)
					: Conversations.FirstOrDefault (x => x.Type == Conversation.Private && x.Pair.Contains (self.Id) && x.Pair.Contains (peerId));
				if (c != null)
					return c;
				var key = RandomNumberGenerator.GetBytes (32);
				c = new Conversation {
					Id = Token (), KeyId = Token (), Key = key, CompanyId = self.CompanyId, DateCreated = DateTime.UtcNow,
					Type = groupId != 0 ? Conversation.Group : Conversation.Private, GroupId = groupId,
					Pair = groupId != 0 ? null : new[] { self.Id, peerId },
				};
				Conversations.Add (c);
				return c;
			}
		}

		public Reader ReaderOf (Conversation c, int employeeId)
		{
			lock (this) {
				if (!c.Readers.TryGetValue (employeeId, out var r))
					c.Readers[employeeId] = r = new Reader ();
				return r;
			}
		}

		// Stores a chat message from its author under the author's id; the server dates it, later than
		// any before it. Null for a message without id or one already stored (a repeat).
		public JsonObject AddMessage (Conversation c, Employee author, JsonObject m)
		{
			var id = m["id"]?.GetValue<string> ();
			lock (this) {
				if (string.IsNullOrEmpty (id) || c.Messages.Any (x => (string) x["id"] == id))
					return null;
				var ds = DateTime.UtcNow;
				if (c.Messages.Count > 0 && ds <= Conversation.DateSent (c.Messages[^1]))
					ds = Conversation.DateSent (c.Messages[^1]).AddTicks (1);
				m["ds"] = ds;
				m["aid"] = author.Id.ToString ();
				m["ae"] = author.Email;
				m["cid"] = c.Id;
				c.Messages.Add (m);
				foreach (var eid in Participants (c).Where (p => p != author.Id))
					Badges[eid] = Badges.GetValueOrDefault (eid) + 1;
				return m;
			}
		}

		// A participant's receipt {"eid", "mid", "date_read"}: it also moves their read date on.
		public bool AddReceipt (Conversation c, int employeeId, JsonObject receipt)
		{
			lock (this) {
				if ((int?) receipt["eid"] != employeeId || receipt["date_read"] == null)
					return false;
				var r = ReaderOf (c, employeeId);
				r.Receipt = receipt;
				var date = ((DateTime) receipt["date_read"]).ToUniversalTime ();
				if (date > r.DateRead)
					r.DateRead = date;
				return true;
			}
		}

		// Ascending by date: the first num after afterDate, else the last num before beforeDate (or of all).
		public List<JsonObject> Messages (Conversation c, int num, DateTime? beforeDate, DateTime? afterDate)
		{
			lock (this) {
				var list = c.Messages.Where (m => (beforeDate == null || Conversation.DateSent (m) < beforeDate) && (afterDate == null || Conversation.DateSent (m) > afterDate));
				return (afterDate != null ? list.Take (num) : list.TakeLast (num)).Select (m => (JsonObject) m.DeepClone ()).ToList ();
			}
		}

		public List<JsonObject> Receipts (Conversation c)
		{
			lock (this)
				return c.Readers.Values.Where (r => r.Receipt != null).Select (r => (JsonObject) r.Receipt.DeepClone ()).ToList ();
		}

		public JsonObject ReaderInfo (Conversation c, int employeeId)
		{
			lock (this) {
				var r = ReaderOf (c, employeeId);
				int unread = c.Messages.Count (m => Conversation.DateSent (m) > r.DateRead && (string) m["aid"] != employeeId.ToString ());
				return new JsonObject { ["date_read"] = r.DateRead, ["num_unread"] = unread };
			}
		}

		// The conversation as the app's Conversation reads it, seen by this employee.
		public JsonObject ConversationDict (Conversation c, int employeeId)
		{
			lock (this) {
				var d = new JsonObject {
					["id"] = c.Id, ["type"] = c.Type, ["company_id"] = c.CompanyId, ["kid"] = c.KeyId,
					["date_created"] = c.DateCreated, ["date_hidden"] = ReaderOf (c, employeeId).DateHidden,
					["message_count"] = c.Messages.Count, ["reader_info"] = ReaderInfo (c, employeeId),
				};
				if (c.Type == Conversation.Private) {
					d["employee_id"] = employeeId;
					d["peer_id"] = c.Pair.First (p => p != employeeId);
				} else {
					d["group_id"] = c.GroupId;
				}
				if (c.Messages.Count > 0)
					d["last_message"] = c.Messages[^1].DeepClone ();
				return d;
			}
		}
	}
}
