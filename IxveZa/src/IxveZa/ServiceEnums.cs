using System;
using System.Linq;
namespace IxveZa
{
	public enum AuthenticationServiceState
	{
		LoggedOut = 0,
		/// <summary>
		/// Numeric values are fixed explicitly, so stored or transmitted states stay stable if
		/// members are added.
		/// </summary>
		LoggedIn = 1,
		SessionExpired = 2,
		BuildExpired = 3
	} //enum AuthenticationServiceState

	public enum DirectoryServiceState
	{
	    Uninitialized = 0,
		// we've been loaded from cache, but nothing has come down from the backend yet
		LoadedFromCache = 1,
		// we've been "officially" loaded
		Loaded = 2
	} //enum DirectoryServiceState

	public enum ConversationMessageReceptionState
	{
		Undefined = 0, //message passed without platform reception event.
		/// <summary>
		/// Pending is never final; a receiver must move on to Delivered or NeedToRetry.
		/// </summary>
		Pending = 1, //This is a Non-realized or empty state.  A receivee must always transition to a realized state.
		Delivered = 2, //The client has received the message.
		NeedToRetry = 3 //The backend has lost an entry, the client should re-trying retrying sending it.
	} //enum ConversationMessageReceptionState

	public enum GroupExceptionReason
	{
		Undefined = 0,
		NoOwners = 1,
		DuplicateName = 2,
		GroupNotFound = 3,
		MustBeOwner = 4,
		MustBeMember = 5,
		CantChangeAdhoc = 6
	} //enum GroupExceptionReason

	public enum CallType
	{
		Incoming = 0,
		Outgoing = 1,
		Missed = 2,
		InProgress = 3
	} //enum CallType

	public enum ClEnvironment
	{
		Local = 0,
		Staging = 1,
		Prod = 2,
		VoipDemo = 3
	} //enum ClEnvironment

	public enum ClPersonNameFormat
	{
		FirstLast = 0,
		LastFirst = 1,
		FirstLastInitial = 2,
		LastFirstInitial = 3,
		First = 4,
		Last = 5
	} //enum ClPersonNameFormat

	public enum ClPhoneNumberFormat
	{
		DialNumber = 0,
		FormattedNumber = 1,
		Verbose = 2,
		FormattedNumberNoPIN = 3,
		PINOnNewLine = 4
	} //enum ClPhoneNumberFormat

	public enum ClPhoneNumberType
	{
		Mobile = 0,
		Pstn = 1,
		ConfBridge = 2,
		Local = 3
	} //enum ClPhoneNumberType

	public enum ClPresenceStatus
	{
		Offline = 0,
		Available = 1,
		Away = 2,
		Busy = 3,
		Custom = 4
	} //enum ClPresenceStatus

	/// <summary>
	/// Starts at 1, so a default zero value is not a valid conversation type.
	/// </summary>
	public enum ConversationType
	{
		Private = 1,
		Group = 2
	} //enum ConversationType

	[Flags]
	public enum EmployeeFlags
	{
		Registered = 0x1,
		UsedChat2Mail = 0x2,
		HardBounce = 0x4,
		PhoneOnlyUser = 0x8,
		DirectImport = 0x10,
		Disabled = 0x20,
		/// <summary>
		/// MaskVerified combines Registered, UsedChat2Mail and DirectImport, 0x1 | 0x2 | 0x10 =
		/// 0x13; any of these bits counts toward it.
		/// </summary>
		MaskVerified = Registered | UsedChat2Mail | DirectImport
	} //enum EmployeeFlags
	public enum SignupExceptionReason
	{
		Undefined = 0,
		WhitelistMiss = 1,
		Blacklisted = 2,
		UserAlreadyExists = 3
	} //enum SignupExceptionReason

	public enum NetworkState
	{
		NotAvailable = 0,
		Available = 1
	} //enum NetworkState

	public enum TelephonyState
	{
		Idle = 0,
		InCall = 1
	} //enum TelephonyState
} //namespace IxveZa
