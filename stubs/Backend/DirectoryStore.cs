// The replacement backend (a stand-in for the product's server): it keeps everything in memory,
// seeded from a JSON file. This file holds the directory's part of the store: rooms and their
// members, the profile fields beyond Store.cs's employee, uploaded files, invites, and which
// version of each employee every session has been sent (the optimistic lock).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Quavotix.Backend
{
	// Names as in the app's ClGroup.
	public class Group
	{
		public const int Global = 0, Private = 1, AdHoc = 2, Everyone = 3;
		[JsonPropertyName ("id")] public int Id { get; set; }
		[JsonPropertyName ("date_created")] public DateTime DateCreated { get; set; }
		[JsonPropertyName ("name")] public string Name { get; set; }
		[JsonPropertyName ("description")] public string Description { get; set; }
		[JsonPropertyName ("group_type")] public int GroupType { get; set; }
		[JsonPropertyName ("employee_id")] public int? EmployeeId { get; set; }
		[JsonPropertyName ("requires_owner")] public bool RequiresOwner { get; set; }
		[JsonIgnore] public int CompanyId { get; set; }
		[JsonIgnore] public List<Member> Members { get; } = new ();
		[JsonIgnore] public bool IsPublic => GroupType == Global || GroupType == Everyone;

		public Member MemberFor (int employeeId) => Members.FirstOrDefault (m => m.EmployeeId == employeeId);
		public bool IsOwner (int employeeId) => MemberFor (employeeId)?.MemberType == Member.Owner;
	}

	// Names as in the app's ClGroupMember.
	public class Member
	{
		public const int Regular = 0, Owner = 1;
		[JsonPropertyName ("id")] public int Id { get; set; }
		[JsonPropertyName ("date_created")] public DateTime DateCreated { get; set; }
		[JsonPropertyName ("group_id")] public int GroupId { get; set; }
		[JsonPropertyName ("employee_id")] public int EmployeeId { get; set; }
		[JsonPropertyName ("member_type")] public int MemberType { get; set; }
	}

	public class Invite
	{
		public int From;
		public string To, Message;
	}

	public partial class Store
	{
		partial class Seed
		{
			[JsonPropertyName ("groups")] public List<SeedGroup> Groups { get; set; } = new ();
		}

		// A seeded room: members by e-mail; owners are members too.
		internal class SeedGroup
		{
			[JsonPropertyName ("name")] public string Name { get; set; }
			[JsonPropertyName ("group_type")] public int GroupType { get; set; }
			[JsonPropertyName ("owners")] public List<string> Owners { get; set; } = new ();
			[JsonPropertyName ("members")] public List<string> Members { get; set; } = new ();
		}

		public readonly List<Group> Groups = new ();
		// Profile fields Employee has no property for, by employee id.
		public readonly Dictionary<int, JsonObject> Profiles = new ();
		// Uploaded photos and media by their path under /static/.
		public readonly Dictionary<string, byte[]> Files = new ();
		public readonly List<Invite> Invites = new ();
		public readonly Dictionary<int, string> PushTokens = new ();
		// Employees a user put in the directory (device contacts, invitees), by the uploader's employee id.
		public readonly Dictionary<int, HashSet<int>> Uploads = new ();
		readonly Dictionary<int, int> versions = new ();
		readonly Dictionary<string, Dictionary<int, int>> seen = new ();
		// Makes the seeded rooms, once the seed's employees have their ids; each seeded person's own
		// number (the mobile one, else the first listed) is their phone_number.
		partial void Seeded (Seed seed)
		{
			lock (this) {
				foreach (var e in Employees.Where (e => e.PhoneNumberList?.Count > 0))
					SetField (e, "phone_number", e.PhoneNumberList.OrderBy (n => n.GetValueOrDefault ("type") == "mobile" ? 0 : 1).First ()["value"]);
				Employee by (string email) => Employees.First (e => e.Email == email.ToLowerInvariant ());
				foreach (var sg in seed.Groups) {
					var g = NewGroup (by (sg.Owners.Concat (sg.Members).First ()).CompanyId, sg.Name, null, sg.GroupType, null, false);
					foreach (var e in sg.Owners)
						AddMember (g, by (e).Id, Member.Owner);
					foreach (var e in sg.Members)
						AddMember (g, by (e).Id, Member.Regular);
				}
			}
		}

		public Group NewGroup (int companyId, string name, string description, int type, int? creator, bool requiresOwner)
		{
			var g = new Group { Id = NewId (), DateCreated = DateTime.UtcNow, CompanyId = companyId, Name = name, Description = description, GroupType = type, EmployeeId = creator, RequiresOwner = requiresOwner };
			Groups.Add (g);
			return g;
		}

		// Adds the employee unless already a member.
		public void AddMember (Group g, int employeeId, int type)
		{
			if (g.MemberFor (employeeId) == null)
				g.Members.Add (new Member { Id = NewId (), DateCreated = DateTime.UtcNow, GroupId = g.Id, EmployeeId = employeeId, MemberType = type });
		}

		public Employee EmployeeById (int id) => Employees.FirstOrDefault (e => e.Id == id);

		JsonObject Profile (int id) => Profiles.TryGetValue (id, out var p) ? p : Profiles[id] = new JsonObject ();

		// The employee as the app reads it: Employee's fields plus the profile's.
		public JsonObject Wire (Employee e)
		{
			var o = JsonSerializer.SerializeToNode (e).AsObject ();
			foreach (var kv in Profile (e.Id))
				o[kv.Key] = kv.Value?.DeepClone ();
			return o;
		}

		public void SetField (Employee e, string name, JsonNode value) => Profile (e.Id)[name] = value;

		// A user sees the rooms of their company that are public, and those they are a member of.
		public List<Group> GroupsOf (Employee u) =>
			Groups.Where (g => g.MemberFor (u.Id) != null || (g.IsPublic && g.CompanyId == u.CompanyId)).ToList ();

		// Their company's people, the people they uploaded and the members of their rooms.
		public List<Employee> PeopleOf (Employee u)
		{
			var ids = new HashSet<int> (GroupsOf (u).SelectMany (g => g.Members).Select (m => m.EmployeeId));
			if (Uploads.TryGetValue (u.Id, out var up))
				ids.UnionWith (up);
			return Employees.Where (e => e.CompanyId == u.CompanyId || ids.Contains (e.Id)).ToList ();
		}

		// The companies that learn of a change to these people: theirs and those of their rooms' members.
		public List<int> CompaniesSeeing (IEnumerable<int> employeeIds)
		{
			var ids = new HashSet<int> (employeeIds);
			ids.UnionWith (Groups.Where (g => g.Members.Any (m => ids.Contains (m.EmployeeId))).SelectMany (g => g.Members).Select (m => m.EmployeeId).ToList ());
			return Employees.Where (e => ids.Contains (e.Id)).Select (e => e.CompanyId).Where (c => c != 0).Distinct ().ToList ();
		}

		// The address's employee; an unknown one is added unregistered, in the company of its domain if any.
		public Employee PersonFor (string email, string phone, int uploaderId)
		{
			var e = email != null ? Employees.FirstOrDefault (x => x.Email == email)
				: Employees.FirstOrDefault (x => Profiles.TryGetValue (x.Id, out var p) && p["phone_number"]?.GetValue<string> () == phone);
			if (e == null) {
				var domain = email == null ? null : Domain (email);
				e = new Employee { Id = NewId (), DateCreated = DateTime.UtcNow, Email = email, CompanyId = Companies.FirstOrDefault (c => c.Domain == domain)?.Id ?? 0 };
				Employees.Add (e);
				if (phone != null)
					SetField (e, "phone_number", phone);
			}
			if (!Uploads.TryGetValue (uploaderId, out var up))
				Uploads[uploaderId] = up = new HashSet<int> ();
			up.Add (e.Id);
			return e;
		}

		#region optimistic lock
		// A save is stale when the employee changed after the saving session was last sent it.
		public void CheckVersion (string session, Employee e)
		{
			versions.TryGetValue (e.Id, out int v);
			if (v > SeenBy (session).GetValueOrDefault (e.Id))
				throw new ClemError ("CLEM_OPTIMISTIC_LOCK");
		}

		// A new version, which the session that made it knows.
		public void Changed (string session, Employee e)
		{
			versions[e.Id] = versions.GetValueOrDefault (e.Id) + 1;
			MarkSeen (session, new[] { e });
		}

		public void MarkSeen (string session, IEnumerable<Employee> list)
		{
			var s = SeenBy (session);
			foreach (var e in list)
				s[e.Id] = versions.GetValueOrDefault (e.Id);
		}

		Dictionary<int, int> SeenBy (string session) => seen.TryGetValue (session, out var s) ? s : seen[session] = new ();
		#endregion
	}
}
