using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// The company directory from the backend: companies, employees, groups and group members.
	/// The last /v1/directory reply is kept in a versioned file cache, so a signed-in start shows the
	/// cached directory (LoadedFromCache) until the first refresh has come down (Loaded). Saves
	/// patch the snapshot with the records the backend returns and raise the update events.
	/// </summary>
	public class ClDirectoryService : ClServiceBase<DirectoryServiceState>, IDirectoryService
	{
		const string CacheName = "directory";

		readonly IAuthenticationService authService;
		readonly IBackendClient backendClient;
		readonly object sync = new object ();

		#region snapshot
		ClCompany mCompany;
		ClEmployee mSelf;
		Dictionary<int, ClCompany> mCompanies = new Dictionary<int, ClCompany> ();
		Dictionary<int, ClEmployee> mEmployees = new Dictionary<int, ClEmployee> ();
		Dictionary<int, ClGroup> mGroups = new Dictionary<int, ClGroup> ();
		List<ClGroupMember> mMembers = new List<ClGroupMember> ();
		#endregion

		VersionedFileCache mCache;
		Task mRefreshTask;

		public ClDirectoryService (IAuthenticationService authService, IBackendClient backendClient)
		{
			this.authService = authService;
			this.backendClient = backendClient;
			CurrentState = DirectoryServiceState.Uninitialized;

			authService.StateChange += HandleAuthStateChange;

			if (authService.CurrentState == AuthenticationServiceState.LoggedIn) {
				Start ();
			}
		}

		public event EventHandler<EventArgs> DataRefresh;
		public event EventHandler<EmployeeUpdateEventArgs> BeforeEmployeeUpdate;
		public event EventHandler<EmployeeUpdateEventArgs> AfterEmployeeUpdate;
		public event EventHandler<GroupUpdateEventArgs> BeforeGroupUpdate;
		public event EventHandler<GroupUpdateEventArgs> AfterGroupUpdate;

		IClUser User { get { return authService.User; } }

		#region state

		void HandleAuthStateChange (object sender, ClServiceStateChangeEventArgs<AuthenticationServiceState> e)
		{
			if (e.NewState == AuthenticationServiceState.LoggedIn) {
				Start ();
			} else {
				mCache = null;
				Apply (new BackendDirectoryResult ());
				SetNewState (DirectoryServiceState.Uninitialized);
			}
		}

		/// <summary>
		/// Shows the cached directory at once, then refreshes it from the backend.
		/// </summary>
		void Start ()
		{
			try {
				BackendDirectoryResult cached = null;
				var cache = CacheManager.CreateVersionedFileCache (User, CacheName);
				cache.Load ((method, url, reader) => {
					using (var jsonReader = new JsonTextReader (reader)) {
						var resp = Serializer.DefaultSerializer.Deserialize<BackendResponse<BackendDirectoryResult>> (jsonReader);
						cached = resp == null ? null : resp.Data;
					}
					return cached != null;
				});

				mCache = cache;
				if (cached != null) {
					Apply (cached);
				}
				if (cached != null && CurrentState == DirectoryServiceState.Uninitialized) {
					SetNewState (DirectoryServiceState.LoadedFromCache);
				}
			} catch (Exception ex) {
				Logger.Default.Error (LogCategory.Connection, "Directory cache load failed: {0}", ex.Message);
			}

			RefreshDataAsync ();
		}

		/// <summary>
		/// Blocks until a first directory is there; only for callers off the main thread that need
		/// the data now (the login screen loads the directory this way).
		/// </summary>
		void EnsureLoaded ()
		{
			if (CurrentState != DirectoryServiceState.Uninitialized || User == null) {
				return;
			}

			try {
				RefreshDataAsync ().Wait ();
			} catch (Exception ex) {
				Logger.Default.Error (LogCategory.Connection, "Directory load failed: {0}", ex.Message);
			}
		}

		/// <summary>
		/// A refresh that has not yet asked the backend is joined; one already asking may have
		/// missed the change, so another follows it.
		/// </summary>
		public Task RefreshDataAsync ()
		{
			lock (sync) {
				if (mRefreshTask == null || mRefreshTask.IsCompleted) {
					mRefreshTask = ClTask.Run (() => Refresh ());
				} else if (mRefreshTask.Status == TaskStatus.Running) {
					mRefreshTask = mRefreshTask.ContinueWith (t => Refresh (), TaskScheduler.Default);
				}
				return mRefreshTask;
			}
		}

		void Refresh ()
		{
			var user = User;
			if (user == null) {
				throw new InvalidOperationException ("Refreshing the directory while signed out");
			}

			var json = backendClient.Get (user, BackendEndpoints.Dir_V1_Directory);
			var resp = Serializer.DeserializeObject<BackendResponse<BackendDirectoryResult>> (json);

			// Signed out (or in as someone else) while the request ran.
			if (user != User) {
				return;
			}
			Apply (resp.Data);
			var cache = mCache;
			if (cache != null) {
				cache.StoreBaseline (CacheIndex.Entry.HttpMethod.GET, BackendEndpoints.Dir_V1_Directory, json);
			}

			SetNewState (DirectoryServiceState.Loaded);
			Raise (DataRefresh, EventArgs.Empty);
		}

		/// <summary>
		/// Replaces the whole snapshot.
		/// </summary>
		void Apply (BackendDirectoryResult data)
		{
			var employees = Overlay (data.Employees);
			var companies = new Dictionary<int, ClCompany> ();
			foreach (var c in (data.Companies ?? new List<ClCompany> ()).Concat (new[] { data.Company }).Where (c => c != null)) {
				companies[c.Id] = c;
			}

			lock (sync) {
				mCompany = data.Company;
				mCompanies = companies;
				mEmployees = new Dictionary<int, ClEmployee> ();
				mSelf = null;
				Store (employees);
				mGroups = (data.Groups ?? new List<ClGroup> ()).GroupBy (g => g.Id).ToDictionary (g => g.Key, g => g.Last ());
				mMembers = data.GroupMembers ?? new List<ClGroupMember> ();
			}
		}

		/// <summary>
		/// Adds or replaces employees in the snapshot.
		/// </summary>
		List<ClEmployee> Merge (IEnumerable<ClEmployee> employees)
		{
			var list = Overlay (employees);
			lock (sync) {
				Store (list);
			}
			return list;
		}

		/// <summary>
		/// Unregistered people get the names and numbers the address book has for them, since their
		/// directory record may carry only an address.
		/// </summary>
		List<ClEmployee> Overlay (IEnumerable<ClEmployee> employees)
		{
			var list = (employees ?? new List<ClEmployee> ()).Where (e => e != null).ToList ();
			try {
				if (list.Any (e => !e.IsConfirmed)) {
					AppServices.DeviceContactService.OverlayContactsData (list.Where (e => !e.IsConfirmed));
				}
			} catch (Exception) {
				// the address book may be out of reach; the directory data stands as it is
			}
			return list;
		}

		/// <summary>
		/// Called under the lock.
		/// </summary>
		void Store (List<ClEmployee> employees)
		{
			var settingsSelf = ClSettings.Instance.Employee;
			var user = User;
			foreach (var e in employees) {
				mEmployees[e.Id] = e;
				if ((settingsSelf != null && settingsSelf.Id == e.Id) ||
					(user != null && string.Equals (e.EmailAddress, user.UserName, StringComparison.OrdinalIgnoreCase))) {
					mSelf = e;
				}
			}
		}

		void Raise<T> (EventHandler<T> handler, T args) where T : EventArgs
		{
			if (handler != null) {
				handler (this, args);
			}
		}

		#endregion

		#region employees and companies

		public IEnumerable<ClEmployee> GetAllEmployees ()
		{
			lock (sync) {
				return mEmployees.Values.ToList ();
			}
		}

		/// <summary>
		/// People of the user's own company.
		/// </summary>
		public IEnumerable<ClEmployee> GetEmployees ()
		{
			EnsureLoaded ();
			var self = GetSelf ();
			return self == null ? new List<ClEmployee> () : GetEmployees (self.CompanyId);
		}

		public IEnumerable<ClEmployee> GetEmployees (int companyId)
		{
			lock (sync) {
				return mEmployees.Values.Where (e => e.CompanyId == companyId).ToList ();
			}
		}

		public ClEmployee GetEmployeeById (int id)
		{
			lock (sync) {
				ClEmployee e;
				mEmployees.TryGetValue (id, out e);
				return e;
			}
		}

		public ClEmployee GetEmployeeById (string id)
		{
			int i;
			return int.TryParse (id, out i) ? GetEmployeeById (i) : null;
		}

		public ClEmployee GetEmployeeByEmail (string email)
		{
			if (string.IsNullOrEmpty (email)) {
				return null;
			}
			lock (sync) {
				return mEmployees.Values.FirstOrDefault (e => string.Equals (e.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
			}
		}

		public ClEmployee GetEmployeeOrUnknownEmployeeById (int id, Action<ClEmployee> modifyIfUnknown = null)
		{
			var e = GetEmployeeById (id);
			if (e == null) {
				e = new ClUnknownEmployee () { Id = id };
				if (modifyIfUnknown != null) {
					modifyIfUnknown (e);
				}
			}
			return e;
		}

		public ClEmployee GetEmployeeOrUnknownEmployeeById (string id, Action<ClEmployee> modifyIfUnknown = null)
		{
			int i;
			int.TryParse (id, out i);
			return GetEmployeeOrUnknownEmployeeById (i, modifyIfUnknown);
		}

		public IEnumerable<ClCompany> GetAllCompanies ()
		{
			lock (sync) {
				return mCompanies.Values.ToList ();
			}
		}

		public ClCompany GetCompany ()
		{
			return mCompany;
		}

		public ClCompany GetCompany (int id)
		{
			lock (sync) {
				ClCompany c;
				mCompanies.TryGetValue (id, out c);
				return c;
			}
		}

		/// <summary>
		/// The signed-in employee; until the directory has it, the one stored at sign-in.
		/// </summary>
		public ClEmployee GetSelf ()
		{
			if (User == null) {
				return null;
			}
			return mSelf ?? ClSettings.Instance.Employee;
		}

		public Task GetUserDataAsync ()
		{
			return ClTask.Run (() => {
				backendClient.Get<BackendResponse<BackendGetUserDataResult>> (User, BackendEndpoints.Dir_V1_Get_User_Data);
			});
		}

		public Task CreateQuavotixNumberAsync (string phoneNumber = "", string areaCode = "")
		{
			return ClTask.Run (() => {
				var resp = backendClient.Post<BackendResponse<BackendCreateQuavotixNumberResult>> (User, BackendEndpoints.Dir_V1_Create_Quavotix_Number, null, new BackendRequestData {
					{ "phone_number", phoneNumber },
					{ "area_code", areaCode }
				});
				Raise (AfterEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = Merge (new[] { resp.Data.Employee }) });
			});
		}

		public Task SaveAsync (IEnumerable<ClEmployee> list)
		{
			var employees = list.ToList ();
			return ClTask.Run (() => {
				Raise (BeforeEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = employees });
				var resp = backendClient.Post<BackendResponse<BackendUpdateEmployeesResult>> (User, BackendEndpoints.Dir_V1_Employee_Batchupdate, null, new BackendRequestData {
					{ "employees", employees }
				});
				Raise (AfterEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = Merge (resp.Data.Employees) });
			});
		}

		/// <summary>
		/// Adds people (device contacts, typed addresses) to the directory. Each given object gets
		/// the id the backend assigned, so callers can chat with or call it straight away.
		/// </summary>
		public Task UploadAsync (IEnumerable<ClEmployee> list)
		{
			var employees = list.ToList ();
			return ClTask.Run (() => Upload (employees));
		}

		void Upload (List<ClEmployee> employees)
		{
			if (employees.Count == 0) {
				return;
			}
			Raise (BeforeEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = employees });
			var resp = backendClient.Post<BackendResponse<BackendUpdateEmployeesResult>> (User, BackendEndpoints.Dir_V1_Upload, null, new BackendRequestData {
				{ "employees", Plain (employees) }
			});
			var saved = Merge (resp.Data.Employees);
			foreach (var e in employees) {
				var match = saved.FirstOrDefault (s => e.CompareEmployee (s));
				if (match != null) {
					e.Id = match.Id;
				}
			}
			Raise (AfterEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = saved });
		}

		/// <summary>
		/// New people among the given ones are uploaded first, so every id sent is known.
		/// </summary>
		void UploadNew (IEnumerable<ClEmployee> employees)
		{
			Upload (employees.Where (e => e != null && e.IsNew ()).ToList ());
		}

		/// <summary>
		/// Address book contacts go up as plain employees, without their device-only data.
		/// </summary>
		static List<ClEmployee> Plain (IEnumerable<ClEmployee> employees)
		{
			return employees.Select (e => e is ClDeviceContact ? ((ClDeviceContact)e).ToEmployee () : e).ToList ();
		}

		public Task InviteAsync (IEnumerable<ClEmployee> list, string customMessage)
		{
			var employees = list.ToList ();
			return ClTask.Run (() => {
				var resp = backendClient.Post<BackendResponse<BackendUpdateEmployeesResult>> (User, BackendEndpoints.Dir_V1_Invite, null, new BackendRequestData {
					{ "employees", Plain (employees) },
					{ "message", customMessage }
				});
				Raise (AfterEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = Merge (resp.Data.Employees) });
				AppServices.DeviceContactService.UpdateInvited (employees.Where (e => !string.IsNullOrEmpty (e.EmailAddress)).Select (e => e.EmailAddress));
			});
		}

		public Task UploadPhotoAsync (ClEmployee employee, byte[] imageData)
		{
			return ClTask.Run (() => {
				var resp = backendClient.Post<BackendResponse<BackendUploadPhotoResult>> (User, BackendEndpoints.Dir_V1_Photo_Upload, null, new BackendRequestData {
					{ "employee_id", employee.Id },
					{ "image", imageData }
				});
				employee.ImageHash = resp.Data.ImageHash;
				var stored = GetEmployeeById (employee.Id);
				if (stored != null && stored != employee) {
					stored.ImageHash = resp.Data.ImageHash;
				}
				Raise (AfterEmployeeUpdate, new EmployeeUpdateEventArgs () { Employees = new List<ClEmployee> { stored ?? employee } });
			});
		}

		public Task UpdateCompanyAsync (ClCompany company)
		{
			return ClTask.Run (() => {
				var resp = backendClient.Post<BackendResponse<BackendUpdateCompanyResult>> (User, BackendEndpoints.Dir_V1_Company, null, new BackendRequestData {
					{ "company", company }
				});
				lock (sync) {
					mCompanies[resp.Data.Company.Id] = resp.Data.Company;
					if (mCompany == null || mCompany.Id == resp.Data.Company.Id) {
						mCompany = resp.Data.Company;
					}
				}
				Raise (DataRefresh, EventArgs.Empty);
			});
		}

		/// <summary>
		/// Returns the hash a media message refers to the upload by.
		/// </summary>
		public Task<string> UploadMediaAsync (byte[] imageData)
		{
			return ClTask.Run (() => backendClient.Post<BackendResponse<BackendUploadMediaResult>> (User, BackendEndpoints.Media_V1_Media_Upload, null, new BackendRequestData {
				{ "data", imageData }
			}).Data.ImageHash);
		}

		#endregion

		#region groups

		public IEnumerable<ClGroup> GetAllGroups ()
		{
			lock (sync) {
				return mGroups.Values.ToList ();
			}
		}

		/// <summary>
		/// The groups the employee is a member of.
		/// </summary>
		public IEnumerable<ClGroup> GetGroups (int employeeId)
		{
			lock (sync) {
				var ids = new HashSet<int> (mMembers.Where (m => m.EmployeeId == employeeId).Select (m => m.GroupId));
				return mGroups.Values.Where (g => ids.Contains (g.Id)).ToList ();
			}
		}

		public ClGroup GetGroup (int groupId)
		{
			lock (sync) {
				ClGroup g;
				mGroups.TryGetValue (groupId, out g);
				return g;
			}
		}

		public IEnumerable<ClGroupMember> GetGroupMembers (ClGroup group)
		{
			lock (sync) {
				return mMembers.Where (m => m.GroupId == group.Id).ToList ();
			}
		}

		/// <summary>
		/// The created group's id (and owner) are copied onto the given group, so its manager can
		/// reload it from the directory. AfterGroupUpdate carries the group's new conversation.
		/// </summary>
		public Task CreateGroupAsync (ClGroup group, IEnumerable<ClGroupMember> members)
		{
			var memberList = members.ToList ();
			return ClTask.Run (() => {
				Raise (BeforeGroupUpdate, new GroupUpdateEventArgs () { Group = group });
				UploadNewMembers (memberList);
				var resp = backendClient.Post<BackendResponse<BackendGroupCreateResult>> (User, BackendEndpoints.Dir_V1_Groups, null, new BackendRequestData {
					{ "action", "create" },
					{ "group", group },
					{ "members", memberList }
				});
				ApplyGroup (resp.Data);
				group.Id = resp.Data.Group.Id;
				group.EmployeeId = resp.Data.Group.EmployeeId;
				Raise (AfterGroupUpdate, new GroupUpdateEventArgs () { Group = resp.Data.Group, Conversation = resp.Data.Conversation });
			});
		}

		public Task SaveGroupAttributesAsync (ClGroup group)
		{
			return PostGroupAction (group, new BackendRequestData {
				{ "action", "save" },
				{ "group", group }
			});
		}

		public Task SaveGroupMembersAsync (ClGroup group, IEnumerable<ClGroupMember> addMembers, IEnumerable<ClGroupMember> removeMembers)
		{
			var add = addMembers.ToList ();
			var remove = removeMembers.ToList ();
			return ClTask.Run (() => {
				UploadNewMembers (add);
				PostGroup (group, new BackendRequestData {
					{ "action", "members" },
					{ "group_id", group.Id },
					{ "add", add },
					{ "remove", remove }
				});
			});
		}

		public Task JoinGroupAsync (ClGroup group)
		{
			return PostGroupAction (group, new BackendRequestData {
				{ "action", "join" },
				{ "group_id", group.Id }
			});
		}

		public Task LeaveGroupAsync (ClGroup group)
		{
			return PostGroupAction (group, new BackendRequestData {
				{ "action", "leave" },
				{ "group_id", group.Id }
			});
		}

		/// <summary>
		/// Every group action answers with the group, its whole member list and the employees
		/// those members refer to.
		/// </summary>
		Task PostGroupAction (ClGroup group, BackendRequestData data)
		{
			return ClTask.Run (() => PostGroup (group, data));
		}

		void PostGroup (ClGroup group, BackendRequestData data)
		{
			Raise (BeforeGroupUpdate, new GroupUpdateEventArgs () { Group = group });
			var resp = backendClient.Post<BackendResponse<BackendGroupSaveResult>> (User, BackendEndpoints.Dir_V1_Groups, null, data);
			ApplyGroup (resp.Data);
			Raise (AfterGroupUpdate, new GroupUpdateEventArgs () { Group = resp.Data.Group ?? group });
		}

		void ApplyGroup (BackendGroupSaveResult result)
		{
			if (result.Employees != null) {
				Merge (result.Employees);
			}
			if (result.Group == null) {
				return;
			}
			lock (sync) {
				mGroups[result.Group.Id] = result.Group;
				if (result.Members != null) {
					mMembers = mMembers.Where (m => m.GroupId != result.Group.Id).Concat (result.Members).ToList ();
				}
			}
		}

		/// <summary>
		/// Member records of people new to the directory get their employee id once uploaded.
		/// </summary>
		void UploadNewMembers (List<ClGroupMember> members)
		{
			var withNew = members.Where (m => m.Employee != null && m.Employee.IsNew ()).ToList ();
			UploadNew (withNew.Select (m => m.Employee));
			foreach (var m in withNew) {
				m.EmployeeId = m.Employee.Id;
			}
		}

		/// <summary>
		/// The invitees of an ad hoc room's conference become its members, so the directory is
		/// refreshed before the task ends.
		/// </summary>
		public Task SendInviteToConferenceCallAsync (ClGroup group, IEnumerable<ClEmployee> invitees)
		{
			var list = invitees.ToList ();
			return ClTask.Run (() => {
				UploadNew (list);
				backendClient.Post<BackendResponse> (User, BackendEndpoints.Dir_V1_Invite_Conf, null, new BackendRequestData {
					{ "group_id", group.Id },
					{ "employee_ids", list.Select (e => e.Id).ToList () }
				});
				if (group.GroupType == ClGroupType.AdHoc) {
					RefreshDataAsync ().Wait ();
				}
			});
		}

		#endregion

		#region push and number verification

		public Task SetPushTokenAsync (string token, string oldToken = null)
		{
			return ClTask.Run (() => {
				backendClient.Post<BackendResponse> (User, BackendEndpoints.Dir_V1_PushToken, null, new BackendRequestData {
					{ "token", token },
					{ "old_token", oldToken }
				});
			});
		}

		public Task<NumberVerificationReceiptToken> RequestNumberVerificationCodeAsync (string phoneNumber)
		{
			return ClTask.Run (() => backendClient.Post<BackendResponse<NumberVerificationReceiptToken>> (User, BackendEndpoints.Verify_V1_Code_Create, null, new BackendRequestData {
				{ "phone_number", phoneNumber }
			}).Data);
		}

		/// <summary>
		/// A confirmed number shows on the user's own record, so the directory is refreshed.
		/// </summary>
		public Task<NumberVerificationReceiptToken> VerifyNumberWithCodeAsync (string phoneNumber, string receiptToken, string code)
		{
			return ClTask.Run (() => {
				var resp = backendClient.Post<BackendResponse<NumberVerificationReceiptToken>> (User, BackendEndpoints.Verify_V1_Code_Confirm, null, new BackendRequestData {
					{ "phone_number", phoneNumber },
					{ "receipt", receiptToken },
					{ "code", code }
				});
				RefreshDataAsync ();
				return resp.Data;
			});
		}

		#endregion
	}
}
