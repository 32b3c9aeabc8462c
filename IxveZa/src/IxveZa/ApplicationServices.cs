using System;
using System.Collections.Generic;
using System.Threading;
namespace IxveZa 
{
	/// <summary>
	/// Interface Declaration for the AppState
	/// Service.  The AppState Service provides
	/// access to services that can't run if the
	/// app is not in the correct state.
	/// </summary>
	public interface IAppStateService
	{
		/// <summary>
		/// When restricted, services that need a given app state may be refused until the
		/// restriction is lifted.
		/// </summary>
		void SetRestriction(bool isRestricted);

		/// <summary>
		/// gets current AppRunMode of the Application
		/// (i.e. Foreground, Background, Dormant, etc.)
		/// </summary>
		AppState CurrentState { get;}

		/// <summary>
		/// Lets background work block until the app reaches the foreground instead of polling
		/// CurrentState.
		/// </summary>
		EventWaitHandle ForegroundWaitHandle { get; }

		/// <summary>
		/// sets the current AppRunMode of the Application
		/// (i.e. Foreground, Background, Dormant, etc.)
		/// </summary>
		void SetRunMode(AppRunMode newMode);

		/// <summary>
		/// Sends when the Application State changes
		/// </summary>
		event EventHandler<ClServiceStateChangeEventArgs<AppState>> StateChange;

		/// <summary>
		/// in some OSes the Application needs to be
		/// initialized before the App can access certain
		/// peripherals (i.e. network, GPS, etc.)
		/// </summary>
		bool CanInit(AppRunMode requestedMode, bool isEssential = false);

		/// <summary>
		/// in some OSes the Application needs to be
		/// in a different state before the App can 
		/// access certain peripherals (i.e. Microphone,
		/// Audio Stream, etc.)
		/// </summary>
		bool CanRun(AppRunMode requestedMode, bool isEssential = false);
	}

    /// <summary>
    /// Tracking starts Uninitialized and moves to SessionStarted once a session begins.
    /// </summary>
    public enum ClTrackState
    {
        Uninitialized = 0,
        SessionStarted = 1
    }

	/// <summary>
	/// Common shape for stateful services: read the state directly or listen for changes through
	/// StateChange.
	/// </summary>
	public interface IServiceBase<T>
	{
		event EventHandler<ClServiceStateChangeEventArgs<T>> StateChange;
		T CurrentState { get; }
	}

	public interface IServiceProvider : IDisposable
	{
		/// <summary>
		/// The class constraint lets callers get null back rather than a default value type.
		/// </summary>
		T Resolve<T>() where T : class;
	}

	public interface IHasId
	{
		int Id { get; set; }
	}

	public interface IClUser : IHasId
	{
		string UserName { get; set; }
		string PersistentSessionToken { get; set; }
	}

	public interface IClCredentials
	{
		string UserName { get; set; }
		string Password { get; set; }
	}

	/// <summary>
	/// Most calls block; the state, not the return value, is what other services watch for
	/// LoggedIn, SessionExpired or BuildExpired.
	/// </summary>
	public interface IAuthenticationService : IServiceBase<AuthenticationServiceState>
    {
		IClUser User { get; }

		BackendProbeResult Probe(string email);
        BackendAuthProbeResult AuthProbe(string email);
    	void SignUp(string email);
        IClUser Login(IClCredentials creds);
        /// <summary>
        /// The hash comes from the sign-up flow and identifies which account is getting the new
        /// password.
        /// </summary>
        IClUser CreatePassword(string hash, string password);
        LoginCodeReceiptToken RequestLoginCode(string email);
        /// <summary>
        /// The receipt token returned by RequestLoginCode must be passed back here together with
        /// the code the user entered.
        /// </summary>
        ClEmployee LoginWithCode(string email, string receiptToken, string loginCode);
        void ForgotPassword(string email);
        void Logout();
		void SetUser(BackendResponse<BackendLoginResult> response);
		void UserSessionExpired(IClUser user);
		void BuildExpired(IClUser user);

		ClEmployee OAuthSignup(IOAuthRequest request);
		ClEmployee OAuthLogin(IOAuthRequest request);
		List<ClEmployee> OAuthGetContacts(IOAuthRequest request);
    } //interface IAuthenticationService

	public interface IBackendClient
	{
		string Get(IClUser user, string uri, System.Collections.Specialized.NameValueCollection args = null);
		string Post(IClUser user, string uri, System.Collections.Specialized.NameValueCollection args = null, object data = null);

		/// <summary>
		/// Typed overloads parse the reply into a BackendResponse subclass; the untyped ones return
		/// the raw body.
		/// </summary>
		T Get<T>(IClUser user, string uri, System.Collections.Specialized.NameValueCollection args = null) where T: BackendResponse;
		T Post<T>(IClUser user, string uri, System.Collections.Specialized.NameValueCollection args = null, object data = null) where T: BackendResponse;
		T Delete<T>(IClUser user, string uri, System.Collections.Specialized.NameValueCollection args = null, object data = null) where T: BackendResponse;
	}

	interface IBatchFactory
	{
		Batch Create(List<BaseAction> actions);
	}
}
