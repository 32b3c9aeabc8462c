// The replacement backend (a stand-in for the product's server): it keeps everything in memory,
// seeded from a JSON file. This file answers the directory's endpoints (people, rooms, profiles,
// photos, invites) and tells each company's apps of a change on /clem/sync/{companyId}.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MQTTnet;
using MQTTnet.Server;

namespace Quavotix.Backend
{
	public sealed partial class BackendServer
	{
		// The app's SyncUpdateActionType and SyncUpdateEntityType.
		const int Create = 1, Update = 2, EmployeeType = 1, GroupType = 2;
		// Profile fields a save may change.
		static readonly string[] ProfileFields = { "first_name", "last_name", "title", "status", "phone_number_list", "email_list", "address_list", "fav_employees" };

		static string Session (HttpContext c) => c.Request.Headers["Session-Token"].ToString ();

		static string Opt (JsonElement body, string name) =>
			body.ValueKind == JsonValueKind.Object && body.TryGetProperty (name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString () : null;

		static JsonElement Field (JsonElement body, string name) =>
			body.ValueKind == JsonValueKind.Object && body.TryGetProperty (name, out var v) && v.ValueKind != JsonValueKind.Null ? v : throw new ClemError ("CLEM_INVALID_PARAMETERS");

		static int Number (JsonElement body, string name) =>
			Field (body, name) is var v && v.ValueKind == JsonValueKind.Number && v.TryGetInt32 (out int i) ? i : throw new ClemError ("CLEM_INVALID_PARAMETERS");

		static List<JsonElement> List (JsonElement body, string name) =>
			Field (body, name) is var v && v.ValueKind == JsonValueKind.Array ? v.EnumerateArray ().ToList () : throw new ClemError ("CLEM_INVALID_PARAMETERS");

		// A directory notice: the apps of these companies refresh their directory.
		void Publish (int authorId, int entityType, int id, int action, IEnumerable<int> companies)
		{
			var payload = JsonSerializer.Serialize (new { aid = authorId, scope = "sync/dir", actions = new[] { new { a = action, t = entityType, id } } });
			foreach (var company in companies.Distinct ())
				Inject ($"/clem/sync/{company}", payload).GetAwaiter ().GetResult ();
		}

		List<int> Audience (Group g) => Store.CompaniesSeeing (g.Members.Select (m => m.EmployeeId)).Append (g.CompanyId).ToList ();

		// A new room comes with its conversation, as the creator's app reads it.
		object GroupReply (Group g, Employee me, bool created) => created
			? new { group = g, members = g.Members, employees = g.Members.Select (m => Store.Wire (Store.EmployeeById (m.EmployeeId))), conversation = Store.ConversationDict (Store.OpenConversation (me, 0, g.Id), me.Id) }
			: new { group = g, members = g.Members, employees = g.Members.Select (m => Store.Wire (Store.EmployeeById (m.EmployeeId))) };

		// The uploaded people, by e-mail address or, without one, by phone number.
		List<Employee> People (User user, JsonElement body, List<Employee> added)
		{
			return List (body, "employees").Select (e => {
				var email = Opt (e, "email")?.Trim ().ToLowerInvariant ();
				var phone = Opt (e, "phone_number");
				if (string.IsNullOrEmpty (email) && string.IsNullOrEmpty (phone))
					throw new ClemError ("CLEM_INVALID_PARAMETERS");
				int count = Store.Employees.Count;
				var person = Store.PersonFor (string.IsNullOrEmpty (email) ? null : email, phone, user.Employee.Id);
				if (Store.Employees.Count > count) {
					person.FirstName = Opt (e, "first_name");
					person.LastName = Opt (e, "last_name");
					added.Add (person);
				}
				return person;
			}).ToList ();
		}

		Group FindGroup (Employee me, int id) =>
			Store.Groups.FirstOrDefault (g => g.Id == id && (g.CompanyId == me.CompanyId || g.MemberFor (me.Id) != null)) ?? throw new ClemError ("CLEM_GROUPS_NOT_FOUND");

		// Names are unique within a company, whatever the case.
		void CheckName (int companyId, Group self, string name)
		{
			if (!string.IsNullOrWhiteSpace (name) && Store.Groups.Any (g => g != self && g.CompanyId == companyId && string.Equals (g.Name, name.Trim (), StringComparison.OrdinalIgnoreCase)))
				throw new ClemError ("CLEM_GROUPS_DUPLICATE_NAME");
		}

		static List<Member> Members (JsonElement body, string name) => List (body, name).Select (m => m.Deserialize<Member> ()).ToList ();

		partial void MapDirectory ()
		{
			web.MapGet ("/v1/directory", (HttpContext c) => {
				var me = RequireUser (c).Employee;
				lock (Store) {
					var people = Store.PeopleOf (me);
					var groups = Store.GroupsOf (me);
					Store.MarkSeen (Session (c), people);
					return Ok (new {
						company = Store.Companies.First (x => x.Id == me.CompanyId),
						companies = Store.Companies.Where (x => people.Any (e => e.CompanyId == x.Id)),
						employees = people.Select (Store.Wire),
						groups,
						members = groups.SelectMany (g => g.Members),
					});
				}
			});

			// A profile save: only one's own record, and only from its latest version.
			web.MapPost ("/v1/employee/batchupdate", async (HttpContext c) => {
				var me = RequireUser (c).Employee;
				var sent = List (await Body (c), "employees");
				lock (Store) {
					if (sent.Any (e => Number (e, "id") != me.Id))
						throw new ClemError ("CLEM_INVALID_PARAMETERS");
					Store.CheckVersion (Session (c), me);
					foreach (var e in sent) {
						foreach (var f in ProfileFields.Where (f => e.TryGetProperty (f, out _))) {
							var v = e.GetProperty (f);
							switch (f) {
							case "first_name": me.FirstName = v.GetString (); break;
							case "last_name": me.LastName = v.GetString (); break;
							case "title": me.Title = v.GetString (); break;
							case "phone_number_list": me.PhoneNumberList = v.Deserialize<List<Dictionary<string, string>>> (); break;
							default: Store.SetField (me, f, JsonNode.Parse (v.GetRawText ())); break;
							}
						}
					}
					Store.Changed (Session (c), me);
				}
				Publish (me.Id, EmployeeType, me.Id, Update, Store.CompaniesSeeing (new[] { me.Id }));
				lock (Store)
					return Ok (new { employees = new[] { Store.Wire (me) } });
			});

			// Device contacts and typed addresses join the directory (unregistered when new).
			web.MapPost ("/v1/upload", async (HttpContext c) => {
				var user = RequireUser (c);
				var body = await Body (c);
				var added = new List<Employee> ();
				List<JsonObject> reply;
				lock (Store)
					reply = People (user, body, added).Select (Store.Wire).ToList ();
				foreach (var e in added)
					Publish (user.Employee.Id, EmployeeType, e.Id, Create, new[] { user.Employee.CompanyId, e.CompanyId }.Where (x => x != 0));
				return Ok (new { employees = reply });
			});

			// Invites are recorded and sent (printed, as the login code is).
			web.MapPost ("/v1/invite", async (HttpContext c) => {
				var user = RequireUser (c);
				var body = await Body (c);
				var message = Opt (body, "message");
				var added = new List<Employee> ();
				var reply = new List<JsonObject> ();
				lock (Store) {
					foreach (var e in People (user, body, added)) {
						var to = e.Email ?? Store.Wire (e)["phone_number"]?.GetValue<string> ();
						Store.Invites.Add (new Invite { From = user.Employee.Id, To = to, Message = message });
						Console.WriteLine ($"{(e.Email != null ? "mail" : "text")} to {to}: {user.Email} invites you to Quavotix. {message}");
						reply.Add (Store.Wire (e));
					}
				}
				foreach (var e in added)
					Publish (user.Employee.Id, EmployeeType, e.Id, Create, new[] { user.Employee.CompanyId, e.CompanyId }.Where (x => x != 0));
				return Ok (new { employees = reply });
			});

			// The photo is kept under the three names the app builds its image URLs from.
			web.MapPost ("/v1/photo/upload", async (HttpContext c) => {
				var me = RequireUser (c).Employee;
				var body = await Body (c);
				if (Number (body, "employee_id") != me.Id)
					throw new ClemError ("CLEM_INVALID_PARAMETERS");
				var bytes = Field (body, "image").GetBytesFromBase64 ();
				var hash = Store.Token ().Substring (0, 12);
				lock (Store) {
					foreach (var size in new[] { "small", "medium", "large" })
						Store.Files[$"users/{me.Id}_{hash}.{size}.jpg"] = bytes;
					Store.SetField (me, "image_hash", hash);
					Store.Changed (Session (c), me);
				}
				Publish (me.Id, EmployeeType, me.Id, Update, Store.CompaniesSeeing (new[] { me.Id }));
				return Ok (new { image_hash = hash });
			});

			web.MapGet ("/static/{**path}", (string path) => {
				lock (Store)
					return Store.Files.TryGetValue (path, out var bytes) ? Results.Bytes (bytes, "image/jpeg") : Results.NotFound ();
			});

			web.MapPost ("/v1/groups", async (HttpContext c) => {
				var me = RequireUser (c).Employee;
				var body = await Body (c);
				var action = Opt (body, "action");
				Group g;
				object reply;
				var audience = new List<int> ();
				lock (Store) {
					switch (action) {
					case "create": {
						var sent = Field (body, "group");
						var members = Members (body, "members");
						CheckName (me.CompanyId, null, Opt (sent, "name"));
						if (members.Any (m => Store.EmployeeById (m.EmployeeId) == null))
							throw new ClemError ("CLEM_INVALID_PARAMETERS");
						bool requiresOwner = sent.TryGetProperty ("requires_owner", out var ro) && ro.ValueKind == JsonValueKind.True;
						if (requiresOwner && !members.Any (m => m.MemberType == Member.Owner))
							throw new ClemError ("CLEM_GROUPS_NO_OWNER");
						g = Store.NewGroup (me.CompanyId, Opt (sent, "name")?.Trim (), Opt (sent, "description"), Number (sent, "group_type"), me.Id, requiresOwner);
						foreach (var m in members)
							Store.AddMember (g, m.EmployeeId, m.MemberType);
						break;
					}
					case "save": {
						var sent = Field (body, "group");
						g = FindGroup (me, Number (sent, "id"));
						if (!g.IsOwner (me.Id))
							throw new ClemError ("CLEM_GROUPS_NOT_OWNER");
						CheckName (g.CompanyId, g, Opt (sent, "name"));
						g.Name = Opt (sent, "name")?.Trim ();
						g.Description = Opt (sent, "description");
						break;
					}
					case "members": {
						g = FindGroup (me, Number (body, "group_id"));
						if (g.GroupType == Group.AdHoc)
							throw new ClemError ("CLEM_GROUPS_CANT_CHANGE_ADHOC");
						if (g.MemberFor (me.Id) == null)
							throw new ClemError ("CLEM_GROUPS_NOT_MEMBER");
						// The app sends its whole member list; records it already has are left alone.
						var add = Members (body, "add").Where (m => g.MemberFor (m.EmployeeId) == null).ToList ();
						var remove = Members (body, "remove").Where (m => g.MemberFor (m.EmployeeId) != null).ToList ();
						if ((remove.Count > 0 || add.Any (m => m.MemberType == Member.Owner)) && !g.IsOwner (me.Id))
							throw new ClemError ("CLEM_GROUPS_NOT_OWNER");
						if (add.Any (m => Store.EmployeeById (m.EmployeeId) == null))
							throw new ClemError ("CLEM_INVALID_PARAMETERS");
						if (g.RequiresOwner && !add.Any (m => m.MemberType == Member.Owner)
						    && g.Members.All (m => m.MemberType != Member.Owner || remove.Any (r => r.EmployeeId == m.EmployeeId)))
							throw new ClemError ("CLEM_GROUPS_NO_OWNER");
						audience.AddRange (Audience (g));
						foreach (var m in add)
							Store.AddMember (g, m.EmployeeId, m.MemberType);
						g.Members.RemoveAll (m => remove.Any (r => r.EmployeeId == m.EmployeeId));
						break;
					}
					case "join":
						g = FindGroup (me, Number (body, "group_id"));
						if (g.GroupType == Group.AdHoc)
							throw new ClemError ("CLEM_GROUPS_CANT_CHANGE_ADHOC");
						if (!g.IsPublic)
							throw new ClemError ("CLEM_GROUPS_WRONG_ACTION");
						Store.AddMember (g, me.Id, Member.Regular);
						break;
					case "leave":
						g = FindGroup (me, Number (body, "group_id"));
						if (g.GroupType == Group.AdHoc)
							throw new ClemError ("CLEM_GROUPS_CANT_CHANGE_ADHOC");
						if (g.MemberFor (me.Id) == null || g.GroupType == Group.Everyone)
							throw new ClemError ("CLEM_GROUPS_NOT_MEMBER");
						if (g.RequiresOwner && g.IsOwner (me.Id) && g.Members.Count (m => m.MemberType == Member.Owner) == 1)
							throw new ClemError ("CLEM_GROUPS_NO_OWNER");
						audience.AddRange (Audience (g));
						g.Members.RemoveAll (m => m.EmployeeId == me.Id);
						break;
					default:
						throw new ClemError ("CLEM_GROUPS_WRONG_ACTION");
					}
					audience.AddRange (Audience (g));
					reply = GroupReply (g, me, action == "create");
				}
				Publish (me.Id, GroupType, g.Id, action == "create" ? Create : Update, audience);
				return Ok (reply);
			});

			web.MapPost ("/v1/push", async (HttpContext c) => {
				var user = RequireUser (c);
				var token = Str (await Body (c), "token");
				lock (Store)
					Store.PushTokens[user.Id] = token;
				return Ok (null);
			});
		}
	}
}
