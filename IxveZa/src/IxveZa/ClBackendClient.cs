using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;

namespace IxveZa
{
	/// <summary>
	/// The backend over HTTP with JSON bodies. A signed-in call carries the user's session token in
	/// the Session-Token header, and a sign-in reply hands a new one back in the same header. A reply
	/// marked Clem-Response is thrown as the mapped BackendException (an expired session or build is
	/// first reported to the auth service); any other failure is thrown as a WebException.
	/// </summary>
	public class ClBackendClient : IBackendClient
	{
		const string SessionTokenHeader = "Session-Token";

		static readonly HttpClient sHttp = new HttpClient ();

		public string Get (IClUser user, string uri, NameValueCollection args = null)
		{
			return Send (HttpMethod.Get, user, uri, args, null).Item2;
		}

		public string Post (IClUser user, string uri, NameValueCollection args = null, object data = null)
		{
			return Send (HttpMethod.Post, user, uri, args, data).Item2;
		}

		public T Get<T> (IClUser user, string uri, NameValueCollection args = null) where T : BackendResponse
		{
			return Parse<T> (Send (HttpMethod.Get, user, uri, args, null));
		}

		public T Post<T> (IClUser user, string uri, NameValueCollection args = null, object data = null) where T : BackendResponse
		{
			return Parse<T> (Send (HttpMethod.Post, user, uri, args, data));
		}

		public T Delete<T> (IClUser user, string uri, NameValueCollection args = null, object data = null) where T : BackendResponse
		{
			return Parse<T> (Send (HttpMethod.Delete, user, uri, args, data));
		}

		static T Parse<T> (Tuple<HttpResponseMessage, string> reply) where T : BackendResponse
		{
			var result = Serializer.DeserializeObject<T> (reply.Item2);
			IEnumerable<string> tokens;
			if (reply.Item1.Headers.TryGetValues (SessionTokenHeader, out tokens))
				result.PersistentSessionToken = tokens.First ();
			return result;
		}

		/// <summary>
		/// Joins the path to the API address with exactly one slash, since a few paths have none.
		/// </summary>
		static string BuildUri (string uri, NameValueCollection args)
		{
			var builder = new StringBuilder (ConnectionConsts.ApiUri.ToString ().TrimEnd ('/'));
			builder.Append ('/').Append (uri.TrimStart ('/'));
			if (args != null) {
				for (int i = 0; i < args.Count; i++) {
					builder.Append (i == 0 ? '?' : '&');
					builder.Append (Uri.EscapeDataString (args.GetKey (i))).Append ('=').Append (Uri.EscapeDataString (args[i] ?? ""));
				}
			}
			return builder.ToString ();
		}

		Tuple<HttpResponseMessage, string> Send (HttpMethod method, IClUser user, string uri, NameValueCollection args, object data)
		{
			var request = new HttpRequestMessage (method, BuildUri (uri, args));
			request.Headers.Add ("App-Version", Platform.AppVersion ?? "");
			if (user != null)
				request.Headers.Add (SessionTokenHeader, user.PersistentSessionToken);
			if (data != null)
				request.Content = new StringContent (Serializer.SerializeObject (data), Encoding.UTF8, "application/json");

			HttpResponseMessage response;
			string content;
			try {
				response = sHttp.SendAsync (request).Result;
				content = response.Content.ReadAsStringAsync ().Result;
			} catch (AggregateException ex) {
				throw new WebException (ex.InnerException.Message, ex.InnerException, WebExceptionStatus.ConnectFailure, null);
			}

			if (!response.IsSuccessStatusCode) {
				var backendException = BackendException.CreateException (response, content);
				if (backendException == null)
					throw new WebException (response.ReasonPhrase, WebExceptionStatus.ProtocolError);
				if (backendException is NoUserException)
					AppServices.AuthService.UserSessionExpired (user);
				else if (backendException is BuildExpiredException)
					AppServices.AuthService.BuildExpired (user);
				throw backendException;
			}
			return Tuple.Create (response, content);
		}
	}
}
