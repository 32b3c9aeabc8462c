// The replacement backend (a stand-in for the product's server): it keeps everything in memory.
// This file holds the conferences of the rooms and the log of one-to-one calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Quavotix.Backend
{
	// One conference of a room; its state goes by name as the app's VoipConferenceState.
	public class Conference
	{
		public string Uid, State = "Started";
		public int Id, GroupId, AuthorId;
		public DateTime StartTime;
		public DateTime? ConnectTime, EndTime;
		// Who is in now, everyone who was in, who was asked in; the media offer of each one in.
		public readonly List<int> Current = new (), All = new (), Invitees = new ();
		public readonly Dictionary<int, string> Offers = new ();
		// Members rung and not answered yet.
		public readonly HashSet<int> Ringing = new ();
	}

	// One one-to-one call, as the broker saw its signalling go by.
	public class CallRecord
	{
		public string CallId;
		public int Caller, Callee;
		public DateTime Start;
		public DateTime? Answered, Ended;
	}

	public partial class Store
	{
		public readonly List<Conference> Conferences = new ();
		public readonly List<CallRecord> CallRecords = new ();

		static long Unix (DateTime d) => (long) (d - DateTime.UnixEpoch).TotalSeconds;

		public JsonObject Participant (int eid)
		{
			var e = Employees.FirstOrDefault (x => x.Id == eid);
			return new JsonObject { ["pid"] = eid.ToString (), ["n"] = $"{e?.FirstName} {e?.LastName}".Trim (), ["eid"] = eid };
		}

		// As the app's VoipConference; it is dialled into on its author's bridge (the company's
		// number and the author's PIN).
		public JsonObject ConferenceDict (Conference c)
		{
			lock (this)
				return new JsonObject {
					["uid"] = c.Uid, ["id"] = c.Id.ToString (), ["state"] = c.State, ["author"] = Participant (c.AuthorId), ["gid"] = c.GroupId,
					["start_time"] = Unix (c.StartTime), ["connect_time"] = c.ConnectTime == null ? null : Unix (c.ConnectTime.Value),
					["end_time"] = c.EndTime == null ? null : Unix (c.EndTime.Value),
					["ps"] = new JsonArray (c.Current.Select (p => (JsonNode) Participant (p)).ToArray ()),
					["all_ps"] = new JsonArray (c.All.Select (p => (JsonNode) Participant (p)).ToArray ()),
					["invitees"] = new JsonArray (c.Invitees.Select (p => (JsonNode) p).ToArray ()),
					["din"] = Companies.FirstOrDefault (x => x.Id == EmployeeById (c.AuthorId)?.CompanyId)?.Din,
					["pin"] = Profile (c.AuthorId)["voipconf_pin"]?.DeepClone (),
					["is_call"] = IsCall (c),
				};
		}

		// A call via Quavotix: the conference of a nameless ad hoc room of at most two, as the
		// app's GroupManager.IsOneOnOne tells a call.
		public bool IsCall (Conference c)
		{
			lock (this) {
				var g = Groups.FirstOrDefault (x => x.Id == c.GroupId);
				return g != null && g.GroupType == Group.AdHoc && string.IsNullOrEmpty (g.Name) && g.Members.Count <= 2;
			}
		}

		// The conferences of the rooms the employee is in, for the inbox.
		public List<JsonObject> ConferencesOf (int eid)
		{
			List<Conference> list;
			lock (this)
				list = Conferences.Where (c => Groups.FirstOrDefault (g => g.Id == c.GroupId)?.MemberFor (eid) != null).ToList ();
			return list.Select (ConferenceDict).ToList ();
		}

		// As the app's VoipCallLogEntryData, seen from the employee's side.
		public List<JsonObject> CallRecordsOf (int eid)
		{
			lock (this)
				return CallRecords.Where (r => r.Caller == eid || r.Callee == eid).Select (r => new JsonObject {
					["call_id"] = r.CallId, ["peer_id"] = r.Caller == eid ? r.Callee : r.Caller,
					// Incoming 0, Outgoing 1, Missed 2, InProgress 3
					["call_type"] = r.Ended == null ? 3 : r.Caller == eid ? 1 : r.Answered != null ? 0 : 2,
					["start_time"] = Unix (r.Start),
					["duration"] = r.Answered == null ? 0 : (int) ((r.Ended ?? DateTime.UtcNow) - r.Answered.Value).TotalSeconds,
				}).ToList ();
		}

		public Conference ConferenceByUid (string uid)
		{
			lock (this)
				return Conferences.FirstOrDefault (c => c.Uid == uid);
		}

		public Conference RunningConference (int groupId)
		{
			lock (this)
				return Conferences.FirstOrDefault (c => c.GroupId == groupId && c.State == "Started");
		}
	}
}
