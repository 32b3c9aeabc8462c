/*
 * Turns backend error responses into typed exceptions. Two public CreateException entry points
 * take either a WebException or an HttpResponseMessage with its body text, and both return null
 * unless the response has a "Clem-Response" header. Otherwise they pass the status code and body
 * to a private overload. That overload parses the body as JSON into a BackendResponse, switches on
 * its Message string to pick a subclass and text, then sets status, parsed response and server
 * message on the result. Some subclasses add a Reason for finer detail, and GroupException builds
 * its message from that reason.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;

namespace IxveZa
{
    public class BackendException : Exception
    {
        public BackendException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// These three properties are set only by the private CreateException overload, so an
        /// exception built directly through a constructor keeps their default values.
        /// </summary>
        public HttpStatusCode StatusCode { get; private set; }
        public string ServerMessage { get; private set; }
        public BackendResponse BackendResponse { get; private set; }

        static Dictionary<string, int> pf;

        /// <summary>
        /// A null result means the error did not come from this backend's error format: either
        /// wex.Response is not an HttpWebResponse (the `as` cast also gives null when there is no
        /// response) or the marker header is missing. The caller then still has the original
        /// WebException to handle.
        /// </summary>
        public static BackendException CreateException(WebException wex)
        {
            var response = wex.Response as HttpWebResponse;
            if (response == null || response.Headers["Clem-Response"] == null)
            {
                return null;
            }
            // The body is read through GetContent, and the WebException becomes the inner
            // exception of whatever typed exception is built.
            var ex = CreateException (response.StatusCode, response.GetContent(), wex);
            return ex;
        }

        /// <summary>
        /// The caller supplies the body text already read, since only the headers are inspected
        /// here. On this path there is no WebException, so the inner exception is always null.
        /// </summary>
        public static BackendException CreateException(HttpResponseMessage responseMessage, string content)
        {
            IEnumerable<string> customValues = null;
            if (!responseMessage.Headers.TryGetValues("Clem-Response", out customValues))
                return null;

            // Only the first header value is checked, and an empty one is treated like a missing
            // header.
            if (string.IsNullOrEmpty(customValues.First()))
                return null;

            var ex = CreateException(responseMessage.StatusCode, content, null);
            return ex;
        }

        /// <summary>
        /// The body must deserialize to a non-null BackendResponse before Message is read on the
        /// next line. Only that Message string decides which exception type is returned.
        /// </summary>
        static BackendException CreateException(HttpStatusCode statusCode, string content, WebException wex)
        {
            var backendResponse = JsonConvert.DeserializeObject<BackendResponse>(content);

            var serverMessage = backendResponse.Message;
            BackendException result = null;

            // A null Message, an unknown code, and the defined codes without a case here (such as
            // INVALID_PARAMETERS, OAUTH_PROVIDER_ERROR and GROUPS_WRONG_ACTION) all fall to the
            // default branch.
            switch (serverMessage)
            {
                case ServerMessages.NO_USER:
                    result = new NoUserException("User session expired", wex);
                    break;

                case ServerMessages.WRONG_CREDENTIALS:
                    result = new WrongCredentialsException("Wrong email or password", wex);
                    break;

                case ServerMessages.DOMAIN_WHITELIST_MISS:
                    // The whitelist and blacklist cases share the message "Wrong email", so
                    // callers must read Reason to tell them apart.
                    result = new SignupException("Wrong email", wex)
                    {
                        Reason = SignupExceptionReason.WhitelistMiss
                    };
                    break;

                case ServerMessages.DOMAIN_BLACKLISTED:
                    result = new SignupException("Wrong email", wex)
                    {
                        Reason = SignupExceptionReason.Blacklisted
                    };
                    break;

                case ServerMessages.OAUTH_EMAIL_MISMATCH:
                    // No Reason is set here, so it keeps the default value of
                    // SignupExceptionReason.
                    result = new SignupException("Email entered does not match verified email", wex);
                    break;

                case ServerMessages.USER_ALREADY_EXISTS:
                    result = new SignupException("User with this email already exists", wex)
                    {
                        Reason = SignupExceptionReason.UserAlreadyExists
                    };
                    break;

                case ServerMessages.USER_DOESNT_EXIST:
                    result = new ForgotPasswordException("There is no account with this email", wex);
                    break;

                case ServerMessages.BUILD_EXPIRED:
                    result = new BuildExpiredException("Build is expired, download a new one", wex);
                    break;

                case ServerMessages.OPTIMISTIC_LOCK:
                    result = new UpdateConflict("This information was updated by another user", wex);
                    break;

                case ServerMessages.GROUPS_DUPLICATE_NAME:
                    // The group cases use the reason-only constructor, so the user-facing text
                    // comes from GroupException.MessageFromReason rather than from this switch.
                    result = new GroupException(GroupExceptionReason.DuplicateName, wex);
                    break;

                case ServerMessages.GROUPS_NO_OWNER:
                    result = new GroupException(GroupExceptionReason.NoOwners, wex);
                    break;

                case ServerMessages.GROUPS_NOT_FOUND:
                    result = new GroupException(GroupExceptionReason.GroupNotFound, wex);
                    break;

                case ServerMessages.GROUPS_NOT_MEMBER:
                    result = new GroupException(GroupExceptionReason.MustBeMember, wex);
                    break;

                case ServerMessages.GROUPS_NOT_OWNER:
                    result = new GroupException(GroupExceptionReason.MustBeOwner, wex);
                    break;

                case ServerMessages.GROUPS_CANT_CHANGE_ADHOC:
                    result = new GroupException(GroupExceptionReason.CantChangeAdhoc, wex);
                    break;

                default:

                    result = new BackendException("System error", wex);

                    break;
            }

            // Every branch above assigns result, so it is non-null here. Setting these properties
            // in one place gives every subclass the same status, parsed response and server code.
            result.StatusCode = statusCode;
            result.BackendResponse = backendResponse;
            result.ServerMessage = serverMessage;
            return result;
        }

        /// <summary>
        /// These constants are the codes the server sends in BackendResponse.Message, and they must
        /// be const to serve as case labels in the switch above.
        /// </summary>
        class ServerMessages
        {
            public const string NO_USER = "CLEM_NO_USER";
            public const string INVALID_PARAMETERS = "CLEM_INVALID_PARAMETERS";
            public const string WRONG_CREDENTIALS = "CLEM_WRONG_CREDENTIALS";
            public const string DOMAIN_WHITELIST_MISS = "CLEM_WHITELIST_MISS";
            public const string DOMAIN_BLACKLISTED = "CLEM_BLACKLISTED";
            public const string USER_ALREADY_EXISTS = "CLEM_USER_ALREADY_EXISTS";
            public const string USER_DOESNT_EXIST = "CLEM_USER_DOESNT_EXIST";
            public const string OAUTH_EMAIL_MISMATCH = "CLEM_OAUTH_EMAIL_MISMATCH";
            public const string OAUTH_PROVIDER_ERROR = "CLEM_OAUTH_PROVIDER_ERROR";
            public const string BUILD_EXPIRED = "CLEM_BUILD_EXPIRED";
            public const string OPTIMISTIC_LOCK = "CLEM_OPTIMISTIC_LOCK";
            public const string GROUPS_NO_OWNER = "CLEM_GROUPS_NO_OWNER";
            public const string GROUPS_DUPLICATE_NAME = "CLEM_GROUPS_DUPLICATE_NAME";
            public const string GROUPS_NOT_FOUND = "CLEM_GROUPS_NOT_FOUND";
            public const string GROUPS_NOT_OWNER = "CLEM_GROUPS_NOT_OWNER";
            public const string GROUPS_NOT_MEMBER = "CLEM_GROUPS_NOT_MEMBER";
            public const string GROUPS_WRONG_ACTION = "CLEM_GROUPS_WRONG_ACTION";
            public const string GROUPS_CANT_CHANGE_ADHOC = "CLEM_GROUPS_CANT_CHANGE_ADHOC";
        }
    }

    public class WrongCredentialsException : BackendException
    {
        public WrongCredentialsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class NoUserException : BackendException
    {
        public NoUserException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class OAuthEmailMismatchException : BackendException
    {
        public OAuthEmailMismatchException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SignupException : BackendException
    {
        public SignupException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// This is assigned only through the object initializers in
        /// BackendException.CreateException. When not assigned it stays at the enum's default.
        /// </summary>
        public SignupExceptionReason Reason { get; internal set; }
    }

    public class ForgotPasswordException : BackendException
    {
        public ForgotPasswordException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class BuildExpiredException : BackendException
    {
        public BuildExpiredException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
    
    public class GroupException : BackendException
    {
        /// <summary>
        /// This constructor does not set Reason, so Reason keeps the default value of
        /// GroupExceptionReason whatever the message says.
        /// </summary>
        public GroupException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Both parameters are optional, so `new GroupException()` gives Reason Undefined and the
        /// generic message "Error updating the group".
        /// </summary>
        public GroupException(GroupExceptionReason reason = GroupExceptionReason.Undefined, Exception innerException = null) 
            : base(MessageFromReason(reason), innerException)
        {
            Reason = reason;
        }

        /// <summary>
        /// Maps each known reason to fixed text. For example, DuplicateName returns "Group with
        /// this name already exists", while Undefined or any value without a case falls through to
        /// the generic message after the switch.
        /// </summary>
        private static string MessageFromReason(GroupExceptionReason reason)
        {
            switch (reason)
            {
                case GroupExceptionReason.DuplicateName:
                    return "Group with this name already exists";

                case GroupExceptionReason.GroupNotFound:
                    return "Group not found";

                case GroupExceptionReason.MustBeMember:
                    return "You must be a member to perform this operation";

                case GroupExceptionReason.MustBeOwner:
                    return "You must be an owner to perform this operation";

                case GroupExceptionReason.NoOwners:
                    return "A group must have owners";

                case GroupExceptionReason.CantChangeAdhoc:
                    return "Ad-hoc group membership cannot be changed";
            }

            return "Error updating the group";
        }

        public GroupExceptionReason Reason { get; private set; }
    }

    /// <summary>
    /// Raised for the OPTIMISTIC_LOCK code, meaning the record changed on the server after this
    /// client read it, so the write was refused rather than overwriting the other change.
    /// </summary>
    public class UpdateConflict : BackendException
    {
        public UpdateConflict(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
