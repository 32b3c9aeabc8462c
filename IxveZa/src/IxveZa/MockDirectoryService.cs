/*
 * Serves an in-memory employee and group directory. The constructor reads employees from an
 * embedded pipe-separated resource, builds four fixed groups and a membership lookup, then sets
 * the service state. Lookups read these lists, and the current user is read from AuthService.
 * Saving employees raises BeforeEmployeeUpdate at once and AfterEmployeeUpdate about 500 ms later
 * on the main-thread scheduler. Several group operations raise AfterGroupUpdate synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Reflection;
using System.Threading;

namespace IxveZa {
	public class MockDirectoryService : ClServiceBase<DirectoryServiceState>, IDirectoryService {
		List<ClEmployee> mEmployees;
		List<ClGroup> mGroups;
		ILookup<int,ClGroupMember> mGroupMembers;
		/// <summary>
		/// Static, so ids keep counting across instances. The first employee of the first instance
		/// gets 10000000, and a second instance starts after the last id handed out.
		/// </summary>
		static int currId = 10000000;

		/// <summary>
		/// Read through AuthService on every access, so it follows whoever is signed in now and is
		/// null when AuthService.User is.
		/// </summary>
		private IClUser user { get { return AuthService.User; } }

		public MockDirectoryService (IAuthenticationService authService)
		{
			AuthService = authService;

			var assembly = Assembly.GetExecutingAssembly();
			// If the resource is missing the stream is null and the StreamReader constructor
			// throws ArgumentNullException.
			using (var stream = assembly.GetManifestResourceStream("IxveZa.Mock.mock_employees.csv")) {
				using (var reader = new StreamReader(stream)) {
					var content = reader.ReadToEnd ();

					// Splitting on both CR and LF with empty entries removed handles either line
					// ending and drops blank lines. Skip(1) drops the header. Rows with fewer than
					// eight fields are filtered out before ids are assigned, so the kept rows get
					// consecutive ids. A non-numeric presence field makes int.Parse throw. ToList
					// runs the query once, so currId advances once per kept row.
					mEmployees = content
						.Split (Environment.NewLine.ToCharArray (), StringSplitOptions.RemoveEmptyEntries)
						.Skip (1).Select (line => line.Split ('|'))
						.Where (row => row.Length > 7)
						.Select (row => new ClEmployee () {
							Id = currId++,
							EmailAddress = row[0],
							FirstName = row[1],
							LastName = row[2],
							PhoneNumber = row[3],
							Status = row[4],
							Title = row[5],
							Presence = (ClPresenceStatus)int.Parse (row[6]),
							ImageHash = row[7]
						}).ToList ();
				}
			}

			mGroups = new List<ClGroup> () {
				new ClGroup(ClGroupType.Global, false) { Id = 1, Name = "All", Description = ""},
				new ClGroup(ClGroupType.Global, false) { Id = 2, Name = "Developers", Description = "There are 10 types of people in this world"},
				new ClGroup(ClGroupType.Global, false) { Id = 3, Name = "Two Guys", Description = "Just the two of us"},
				new ClGroup(ClGroupType.Global, false) { Id = 4, Name = "Solo", Description = "One is the lonliest number!"},
			};

			// Group 1 holds everyone. Group 2 holds ids with Id % 4 == 1, which for a first
			// instance is the 2nd, 6th, 10th employee and so on. Groups 3 and 4 pick fixed list
			// positions, so fewer than three employees throws ArgumentOutOfRangeException.
			mGroupMembers = mEmployees.Select (e => new ClGroupMember() { GroupId = 1, EmployeeId = e.Id })
				.Union(mEmployees.Where(e => e.Id % 4 == 1).Select(e => new ClGroupMember() { GroupId = 2, EmployeeId = e.Id}))
				.Union(new ClGroupMember[] { 
					new ClGroupMember() { GroupId = 3, EmployeeId = mEmployees[1].Id },
					new ClGroupMember() { GroupId = 3, EmployeeId = mEmployees[2].Id },
					new ClGroupMember() { GroupId = 4, EmployeeId = mEmployees[0].Id }
				})
				.ToLookup(m => m.GroupId, IntEqualityComparer.Instance);

			// SetNewState raises StateChange only if the state actually changes.
			SetNewState (DirectoryServiceState.LoadedFromCache);
		}

		public IAuthenticationService AuthService { get; set; }

		public event EventHandler<EventArgs> DataRefresh;

		public event EventHandler<EmployeeUpdateEventArgs> BeforeEmployeeUpdate;
		public event EventHandler<EmployeeUpdateEventArgs> AfterEmployeeUpdate;

		public event EventHandler<GroupUpdateEventArgs> BeforeGroupUpdate;
		public event EventHandler<GroupUpdateEventArgs> AfterGroupUpdate;

		public ClCompany GetCompany() {
			// The company name is derived from the user's UserName, so this throws when no user is
			// signed in.
			return new ClCompany() { Name = user.UserName.GetEmailDomain () };
		}

		/// <summary>
		/// The id is ignored; there is only one company.
		/// </summary>
		public ClCompany GetCompany(int id) {
			return GetCompany ();
		}

		/// <summary>
		/// Returns the live internal list. GetEmployees(companyId) instead returns a new filtered
		/// list.
		/// </summary>
		public IEnumerable<ClEmployee> GetEmployees() {
			return mEmployees;
		}

		public IEnumerable<ClEmployee> GetEmployees(int companyId) {
			return mEmployees.Select (e => e).Where (e => e.CompanyId == companyId).ToList ();
		}


		public Task GetUserDataAsync () {
			return null;
		}

		public Task CreateQuavotixNumberAsync (string phoneNumber = "", string areaCode = "")
		{
			return null;
		}

		/// <summary>
		/// Each event gets its own ToList snapshot, so the caller's sequence is enumerated twice.
		/// </summary>
		public Task SaveAsync (IEnumerable<ClEmployee> list)
		{
			if (BeforeEmployeeUpdate != null) {
				BeforeEmployeeUpdate (this, new EmployeeUpdateEventArgs () { Employees = list.ToList () });
			}

			ClTask.Run (() => Thread.Sleep (500))
				.ContinueWith (t => {
					if (AfterEmployeeUpdate != null) {
						AfterEmployeeUpdate (this, new EmployeeUpdateEventArgs () { Employees = list.ToList () });
					}
				}, AppServices.MainThreadScheduler);

			return null;
		}

		public Task UploadAsync (IEnumerable<ClEmployee> list)
		{
			return null;
		}

		public Task InviteAsync (IEnumerable<ClEmployee> list, string customMessage)
		{
			return null;
		}

		public Task UploadPhotoAsync (ClEmployee employee, byte[] imageData)
		{
			// Only waits about one second; the image is not stored.
			return ClTask.Run (() => Thread.Sleep (1000));
		}

		public Task<string> UploadMediaAsync (byte[] imageData) {
			return null;
		}

		/// <summary>
		/// The email comparison ignores case. Returns null when no employee has the user's address.
		/// </summary>
		public ClEmployee GetSelf() {
			if (user == null)
				throw new Exception ("Calling GetSelf with null user");

			if (mEmployees == null) {
				mEmployees = GetEmployees() as List<ClEmployee>;
			}

			return mEmployees.Where (e => e.EmailAddress.Equals (user.UserName, StringComparison.OrdinalIgnoreCase))
				.FirstOrDefault ();
		}

		public ClEmployee GetEmployeeById(int id) {
			var employees = GetEmployees ();
			return employees.FirstOrDefault (e => e.Id == id);
		}

		/// <summary>
		/// Returns null for a non-numeric string instead of throwing.
		/// </summary>
		public ClEmployee GetEmployeeById(string s) {
			int id;
			if (int.TryParse (s, out id))
				return GetEmployeeById (id);
			else
				return null;
		}

		public ClEmployee GetEmployeeByEmail(string email) {
			var employees = GetEmployees ();
			// Addresses match whatever their case.
			return employees.FirstOrDefault (e => string.Equals (e.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The callback runs only on the placeholder, which keeps the requested id.
		/// </summary>
		public ClEmployee GetEmployeeOrUnknownEmployeeById (int id, System.Action<ClEmployee> modifyIfUnknown = null) {
			var e = GetEmployeeById (id);
			if (e == null) {
				e = new ClUnknownEmployee () { Id = id };
				if (modifyIfUnknown != null) {
					modifyIfUnknown (e);
				}
			}

			return e;
		}

		/// <summary>
		/// An unparsable string yields a placeholder with Id 0.
		/// </summary>
		public ClEmployee GetEmployeeOrUnknownEmployeeById (string s, System.Action<ClEmployee> modifyIfUnknown = null) {
			int id;
			if (int.TryParse (s, out id))
				return GetEmployeeOrUnknownEmployeeById( id, modifyIfUnknown);
			else {
				ClEmployee e = new ClUnknownEmployee () { Id = 0 };
				if (modifyIfUnknown != null) {
					modifyIfUnknown (e);
				}

				return e;
			}
		}

		public Task SetPushTokenAsync(string token, string oldToken = null) {
			return ClTask.Run (() => { });
		}

		public IEnumerable<ClEmployee> GetAllEmployees() {
			return mEmployees;
		}

		public IEnumerable<ClCompany> GetAllCompanies() {
			return new List<ClCompany> () { GetCompany () };
		}

		/// <summary>
		/// Callers going through IServiceBase always see Loaded here, even though the constructor
		/// set the class's own state to LoadedFromCache.
		/// </summary>
		DirectoryServiceState IServiceBase<DirectoryServiceState>.CurrentState {
			get {
				return DirectoryServiceState.Loaded;
			}
		}

		/// <summary>
		/// Forwards to the base class's StateChange event, so handlers are stored there.
		/// </summary>
		event EventHandler<ClServiceStateChangeEventArgs<DirectoryServiceState>> IServiceBase<DirectoryServiceState>.StateChange {
			add { StateChange += value; }
			remove { StateChange -= value; }
		}  


		public IEnumerable<ClGroup> GetAllGroups() {
			return mGroups;
		}

		/// <summary>
		/// Each group gets a new GroupManager. An unknown employeeId passes null to Contains.
		/// </summary>
		public IEnumerable<ClGroup> GetGroups(int employeeId) {
			return mGroups.Where (g => {
				var manager = new GroupManager (g, null);
				return manager.Members.Contains (GetEmployeeById (employeeId));
			}).ToList ();
		}

		public ClGroup GetGroup(int groupId) {
			return GetAllGroups ().FirstOrDefault (g => g.Id == groupId);
		}

		public IEnumerable<ClGroupMember> GetGroupMembers(ClGroup group) {
			// ILookup returns an empty sequence, not an exception, for a group id with no members.
			return mGroupMembers [group.Id];
		}

		public Task DeleteGroupAsync(ClGroup group) {
			groupUpdateEvent (group);
			throw new NotImplementedException ();
		}

		public Task JoinGroupAsync(ClGroup group) {
			groupUpdateEvent (group);
			throw new NotImplementedException ();
		}

		public Task LeaveGroupAsync(ClGroup group) {
			groupUpdateEvent (group);
			throw new NotImplementedException ();
		}

		public Task CreateGroupAsync(ClGroup group, IEnumerable<ClGroupMember> members) {
			groupUpdateEvent (group);
			return ClTask.Run (() => Thread.Sleep (2000));
		}

		public Task SendInviteToConferenceCallAsync(ClGroup group, IEnumerable<ClEmployee> invitees) {
			throw new NotImplementedException ();
		}

		public Task UpdateCompanyAsync(ClCompany company) {
			throw new NotImplementedException ();
		}

		public Task SaveGroupAttributesAsync(ClGroup group) {
			groupUpdateEvent (group);
			throw new NotImplementedException ();
		}

		public Task SaveGroupMembersAsync(ClGroup group, IEnumerable<ClGroupMember> addMembers, IEnumerable<ClGroupMember> removeMembers) {
			groupUpdateEvent (group);
			throw new NotImplementedException ();
		}

		/// <summary>
		/// Raised synchronously on the caller's thread; BeforeGroupUpdate is never raised here.
		/// </summary>
		private void groupUpdateEvent(ClGroup group)
		{
			if (AfterGroupUpdate != null) {
				AfterGroupUpdate (this, new GroupUpdateEventArgs () { Group = group });
			}
		}

		/// <summary>
		/// Only waits about 800 ms; no data is reloaded and DataRefresh is not raised.
		/// </summary>
		public Task RefreshDataAsync() {
			return ClTask.Run (() => Thread.Sleep (800)).ContinueWith (t => {
			});
		}

		public Task<NumberVerificationReceiptToken> RequestNumberVerificationCodeAsync(string phoneNumber) {
			throw new NotImplementedException ();
		}

		public Task<NumberVerificationReceiptToken> VerifyNumberWithCodeAsync(string phoneNumber, string receiptToken, string code) {
			throw new NotImplementedException ();
		}
	}
}
