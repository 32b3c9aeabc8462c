// The replacement backend (a stand-in for the product's server): it keeps everything in memory,
// seeded from a JSON file. This file holds the store and the wire objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Quavotix.Backend
{
	public class Company
	{
		[JsonPropertyName ("id")] public int Id { get; set; }
		[JsonPropertyName ("name")] public string Name { get; set; }
		[JsonPropertyName ("domain")] public string Domain { get; set; }
		[JsonPropertyName ("din")] public string Din { get; set; }
	}

	// Names as in the app's ClEmployee (and "id"/"date_created" of its base class).
	public class Employee
	{
		public const int Registered = 0x1;
		[JsonPropertyName ("id")] public int Id { get; set; }
		[JsonPropertyName ("date_created")] public DateTime DateCreated { get; set; }
		[JsonPropertyName ("company_id")] public int CompanyId { get; set; }
		[JsonPropertyName ("first_name")] public string FirstName { get; set; }
		[JsonPropertyName ("last_name")] public string LastName { get; set; }
		[JsonPropertyName ("email")] public string Email { get; set; }
		[JsonPropertyName ("title")] public string Title { get; set; }
		[JsonPropertyName ("phone_number_list")] public List<Dictionary<string, string>> PhoneNumberList { get; set; }
		[JsonPropertyName ("flags")] public int Flags { get; set; }
		[JsonPropertyName ("is_confirmed")] public bool IsConfirmed => (Flags & Registered) != 0;
	}

	public class User
	{
		[JsonPropertyName ("id")] public int Id { get; set; }
		[JsonPropertyName ("email")] public string Email { get; set; }
		[JsonPropertyName ("sessionToken")] public string SessionToken { get; set; }
		[JsonIgnore] public Employee Employee { get; set; }
	}

	public class LoginCode
	{
		public string Email, Receipt, Code;
		public bool Used;
	}

	// A refusal the app understands: the CLEM_* message plus an HTTP status.
	public class ClemError : Exception
	{
		public ClemError (string code) : base (code) { }
		public int Status => Message switch {
			"CLEM_NO_USER" => 401,
			"CLEM_WHITELIST_MISS" or "CLEM_BLACKLISTED" or "CLEM_BUILD_EXPIRED" => 403,
			_ => 400,
		};
	}

	public partial class Store
	{
		partial class Seed
		{
			[JsonPropertyName ("blacklist")] public List<string> Blacklist { get; set; } = new ();
			[JsonPropertyName ("companies")] public List<Company> Companies { get; set; } = new ();
			[JsonPropertyName ("employees")] public List<Employee> Employees { get; set; } = new ();
		}

		public readonly List<string> Blacklist = new ();
		public readonly List<Company> Companies = new ();
		public readonly List<Employee> Employees = new ();
		public readonly List<User> Users = new ();
		public readonly Dictionary<string, User> Sessions = new ();
		public readonly List<LoginCode> LoginCodes = new ();
		int lastId;

		public int NewId () => ++lastId;

		// What each area makes of the seed, once the employees have their ids.
		partial void Seeded (Seed seed);

		public static string Token () => Convert.ToHexString (RandomNumberGenerator.GetBytes (16)).ToLowerInvariant ();

		public static string Domain (string email)
		{
			int at = email.LastIndexOf ('@');
			if (at <= 0 || at == email.Length - 1)
				throw new ClemError ("CLEM_INVALID_PARAMETERS");
			return email.Substring (at + 1);
		}

		// Companies and employees get ids here; an employee belongs to the company of its e-mail domain.
		public static Store Load (string path)
		{
			var seed = JsonSerializer.Deserialize<Seed> (File.ReadAllText (path));
			var s = new Store ();
			s.Blacklist.AddRange (seed.Blacklist.Select (d => d.ToLowerInvariant ()));
			foreach (var c in seed.Companies) {
				c.Id = s.NewId ();
				c.Domain = c.Domain.ToLowerInvariant ();
				s.Companies.Add (c);
			}
			foreach (var e in seed.Employees) {
				e.Email = e.Email.ToLowerInvariant ();
				e.Id = s.NewId ();
				e.DateCreated = DateTime.UtcNow;
				e.CompanyId = s.Companies.First (c => c.Domain == Domain (e.Email)).Id;
				s.Employees.Add (e);
			}
			s.Seeded (seed);
			return s;
		}

		// Sign-in is open to the seeded companies' domains only.
		public Company CompanyFor (string email)
		{
			var domain = Domain (email);
			lock (this) {
				if (Blacklist.Contains (domain))
					throw new ClemError ("CLEM_BLACKLISTED");
				return Companies.FirstOrDefault (c => c.Domain == domain) ?? throw new ClemError ("CLEM_WHITELIST_MISS");
			}
		}

		public User UserByEmail (string email)
		{
			lock (this)
				return Users.FirstOrDefault (u => u.Email == email);
		}

		public User UserByToken (string token)
		{
			lock (this)
				return token != null && Sessions.TryGetValue (token, out var u) ? u : null;
		}

		// New login code and receipt for an address (the domain must be checked before).
		public LoginCode NewLoginCode (string email)
		{
			var lc = new LoginCode { Email = email, Receipt = Token (), Code = RandomNumberGenerator.GetInt32 (1000000).ToString ("D6") };
			lock (this)
				LoginCodes.Add (lc);
			return lc;
		}

		// Marks a matching unused code as used; false when there is none.
		public bool UseLoginCode (string email, string receipt, string code)
		{
			lock (this) {
				var lc = LoginCodes.FirstOrDefault (c => c.Email == email && c.Receipt == receipt && c.Code == code && !c.Used);
				if (lc != null)
					lc.Used = true;
				return lc != null;
			}
		}

		// Gives the address a new session token, creating its employee and user when missing.
		// isNew: the employee had no user before.
		public User SignIn (string email, out bool isNew)
		{
			var company = CompanyFor (email);
			lock (this) {
				var emp = Employees.FirstOrDefault (e => e.Email == email);
				if (emp == null) {
					emp = new Employee { Id = NewId (), DateCreated = DateTime.UtcNow, CompanyId = company.Id, Email = email, FirstName = email.Split ('@')[0] };
					Employees.Add (emp);
				}
				var user = Users.FirstOrDefault (u => u.Employee == emp);
				isNew = user == null;
				if (isNew) {
					user = new User { Id = NewId (), Email = email, Employee = emp };
					Users.Add (user);
				}
				emp.Flags |= Employee.Registered;
				// The member's PIN on the company's dial-in bridge.
				Profile (emp.Id)["voipconf_pin"] ??= RandomNumberGenerator.GetInt32 (1000000).ToString ("D6");
				user.SessionToken = Token ();
				Sessions[user.SessionToken] = user;
				return user;
			}
		}
	}
}
