using System;
using System.Threading;
using System.Threading.Tasks;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Login view model. Main observable for the login page object.
	/// </summary>
	public class LoginViewModel : ViewModelBase
	{
		IxveZa.IAuthenticationService service;

		/// <summary>
		/// Initializes a new instance of the <see cref="Quavotix.ViewModels.LoginViewModel"/> class.
		/// </summary>
		/// <param name="service">Service.</param>
		public LoginViewModel (IxveZa.IAuthenticationService service) : base (false)
		{
			this.service = service;
			Username = "";
			Password = "";
		}

		/// <summary>
		/// Gets or sets the user.
		/// </summary>
		/// <value>The user.</value>
		public IxveZa.IClUser User { get; set; }

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>The username.</value>
		public string Username { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password{ get; set; }

		/// <summary>
		/// Performs login action
		/// </summary>
		/// <returns>The async.</returns>
		/// <param name="cancellationToken">Cancellation token.</param>
		public Task LoginAsync(CancellationToken cancellationToken)
		{
			// IsBusy is set on the calling thread before the work starts, and the continuation
			// always clears it, whether the login succeeded, failed or was cancelled before it
			// started.
			IsBusy = true;
			return Task.Run (() => {
				// Cleared first, so a login that throws leaves User null rather than holding the
				// previous account.
				User = null;
				User = service.Login (new IxveZa.ClCredentials(Username, Password));
			}, cancellationToken)
			.ContinueWith((t) => {
				IsBusy = false;
				if(t.IsFaulted)
				{
					// Rethrowing makes the returned task faulted, so awaiting callers see the
					// login failure.
					throw new AggregateException(t.Exception);
				}
				// A login cancelled before it started ends the returned task with the cancellation.
				if(t.IsCanceled)
					throw new OperationCanceledException(cancellationToken);
			}, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.FromCurrentSynchronizationContext ());
		}

		/// <summary>
        /// Runs custom validations for this view model 😛
        /// </summary>
		public override void Validate()
		{
			ValidateProperty(() => !string.IsNullOrWhiteSpace(Username), "Email cannot be empty");
			// Skipped when the user name is blank, so a blank field reports only "Email cannot be
			// empty" and not a second message.
			ValidateProperty(() => string.IsNullOrWhiteSpace(Username) || IxveZa.Validation.IsValidEmail(Username), "Invalid email");
			// Passwords are not trimmed, so an all-space password passes this check.
			ValidateProperty(() => !string.IsNullOrEmpty(Password), "Password cannot be empty");

			base.Validate ();
		}
	}
}
