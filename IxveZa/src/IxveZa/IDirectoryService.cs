/*
 * Holds the app's directory of employees, companies and groups. Its state moves from
 * uninitialized, to loaded from cache, to loaded once the backend has answered. The lookups are
 * synchronous. Refreshing, saving, uploading, inviting, group changes, push tokens and phone
 * number verification run as tasks. Employee and group updates raise paired before and after
 * events, and DataRefresh signals new data.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxveZa
{
	public interface IDirectoryService : IServiceBase<DirectoryServiceState>
	{
		event EventHandler<EventArgs> DataRefresh;
		event EventHandler<EmployeeUpdateEventArgs> BeforeEmployeeUpdate;
		event EventHandler<EmployeeUpdateEventArgs> AfterEmployeeUpdate;
		event EventHandler<GroupUpdateEventArgs> BeforeGroupUpdate;
		event EventHandler<GroupUpdateEventArgs> AfterGroupUpdate;

		Task RefreshDataAsync();

		IEnumerable<ClEmployee> GetAllEmployees();
		IEnumerable<ClEmployee> GetEmployees();
		IEnumerable<ClEmployee> GetEmployees(int companyId);
		ClEmployee GetEmployeeById(int id);
		/// <summary>
		/// Employees can be looked up by int id or by string id.
		/// </summary>
		ClEmployee GetEmployeeById(string id);
		ClEmployee GetEmployeeByEmail(string email);
		/// <summary>
		/// The OrUnknown lookups take an optional callback, which defaults to null.
		/// </summary>
		ClEmployee GetEmployeeOrUnknownEmployeeById(int id, Action<ClEmployee> modifyIfUnknown = null);
		ClEmployee GetEmployeeOrUnknownEmployeeById(string id, Action<ClEmployee> modifyIfUnknown = null);

		IEnumerable<ClCompany> GetAllCompanies();
		ClCompany GetCompany();
		ClCompany GetCompany(int id);
		ClEmployee GetSelf();

		Task GetUserDataAsync();
		/// <summary>
		/// Both number arguments default to empty strings, not null.
		/// </summary>
		Task CreateQuavotixNumberAsync(string phoneNumber = "", string areaCode = "");
		Task SaveAsync(IEnumerable<ClEmployee> list);
		Task UploadAsync(IEnumerable<ClEmployee> list);
		Task InviteAsync(IEnumerable<ClEmployee> list, string customMessage);
		Task UploadPhotoAsync(ClEmployee employee, byte[] imageData);
		Task UpdateCompanyAsync(ClCompany company);
		Task<string> UploadMediaAsync(byte[] imageData);

		IEnumerable<ClGroup> GetAllGroups();
		IEnumerable<ClGroup> GetGroups(int employeeId);
		ClGroup GetGroup(int groupId);
		IEnumerable<ClGroupMember> GetGroupMembers(ClGroup group);
		Task CreateGroupAsync(ClGroup group, IEnumerable<ClGroupMember> members);
		Task SaveGroupAttributesAsync(ClGroup group);
		Task SaveGroupMembersAsync(ClGroup group, IEnumerable<ClGroupMember> addMembers, IEnumerable<ClGroupMember> removeMembers);
		Task JoinGroupAsync(ClGroup group);
		Task LeaveGroupAsync(ClGroup group);
		Task SendInviteToConferenceCallAsync(ClGroup group, IEnumerable<ClEmployee> invitees);

		/// <summary>
		/// oldToken is optional and defaults to null.
		/// </summary>
		Task SetPushTokenAsync(string token, string oldToken = null);
		/// <summary>
		/// Requesting a code returns a receipt token. VerifyNumberWithCodeAsync takes that token
		/// back together with the phone number and the code.
		/// </summary>
		Task<NumberVerificationReceiptToken> RequestNumberVerificationCodeAsync(string phoneNumber);
		Task<NumberVerificationReceiptToken> VerifyNumberWithCodeAsync(string phoneNumber, string receiptToken, string code);
	}
}
