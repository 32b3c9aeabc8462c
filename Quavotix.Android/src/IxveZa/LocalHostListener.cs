/*
 * Runs an HTTP server on the loopback address so local clients, such as page scripts, can call
 * into the app. Init binds the server and moves to the next port when the current one is taken.
 * HandleRequest answers employee lookups with JSON and raises LoadParamsRequested for other
 * actions.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace IxveZa
{
	public class LocalHostListener
	{
		HttpListener Listener;
		public int LocalHostPort = 7864;

		private static LocalHostListener mInstance;
		public static LocalHostListener Instance {
			get {
				if (mInstance == null) {
					mInstance = new LocalHostListener();
				}

				return mInstance;
			}
		}

		private LocalHostListener ()
		{
		}

		/// <summary>
		/// Handlers are wrapped by WeakEventHandler when added. Remove has to look up the wrapper
		/// that matches the given handler, because the raw handler is not what the list holds.
		/// </summary>
		public event EventHandler<LocalHostLoadParamsEventArgs> LoadParamsRequested {
			add {
				mLoadParamsRequested += WeakEventHandler<LocalHostLoadParamsEventArgs>.Create (value, h => mLoadParamsRequested -= h);
			}
			remove {
				mLoadParamsRequested -= WeakEventHandler<LocalHostLoadParamsEventArgs>.EventFindWeakHandler (mLoadParamsRequested, value);
			}
		}

		/// <summary>
		/// Starts as an empty delegate so it can be invoked without a null check when nothing is
		/// subscribed.
		/// </summary>
		private EventHandler<LocalHostLoadParamsEventArgs> mLoadParamsRequested = delegate {};

		public int Init() //Returns port on success
		{
			try {
				if (Listener == null) {
					Listener = new HttpListener ();
					Listener.Prefixes.Add ("http://localhost:" + LocalHostPort + "/");
					Listener.Prefixes.Add ("http://127.0.0.1:" + LocalHostPort + "/");
				} 

				// Calling Stop before Start lets a repeated Init restart a listener that already
				// exists.
				Listener.Stop ();
				Listener.Start ();
				Listener.BeginGetContext (HandleRequest, Listener);
			} catch (HttpListenerException e) when (e.ErrorCode == new SocketException ((int)SocketError.AddressAlreadyInUse).ErrorCode) {
				//Sometimes the app can bind to a port but HttpListener can't start on the same port.
				//Only then is the next port tried; any other failure is thrown to the caller.
				Listener = null;
				LocalHostPort++;
				return Init ();
			}

			// This is the port actually bound, for example 7865 when 7864 was already in use.
			return LocalHostPort;
		}

		public void HandleRequest (IAsyncResult result)
		{
			HttpListenerContext context = Listener.EndGetContext (result);
			// Accepting the next request straight away keeps the listener serving while this one
			// is handled.
			Listener.BeginGetContext (HandleRequest, Listener);

			Dictionary<string, string> parameters = context.Request.RawUrl.ParseURLParams ();
			if (!String.IsNullOrWhiteSpace (parameters.GetValueOrDefault ("action"))) {
				// Only a get with type Employee and a numeric id returns data. A get of any other
				// kind, a log action or a bad id all fall through to a plain true reply. Any other
				// action raises LoadParamsRequested before that reply.
				if (String.Equals (parameters ["action"], "get")) {
					if (String.Equals (parameters.GetValueOrDefault ("type"), "Employee") && !String.IsNullOrWhiteSpace (parameters.GetValueOrDefault ("id"))) {
						try {
							int id = Convert.ToInt32 (parameters ["id"]);
							ClEmployee employee = AppServices.DirectoryService.GetEmployeeById (id);
							ReturnAjaxWith (context, JsonConvert.SerializeObject (employee, Formatting.None, Serializer.SerializerSettings));
							return;
						} catch {
							AppServices.TrackingService.Error ("Load Employee Failed", "Invalid id for employee was sent from js.");
						}
					}
				} else if (!string.Equals (parameters ["action"], "log")) {
					mLoadParamsRequested(this, new LocalHostLoadParamsEventArgs{ Params = parameters });	
				}
			}
			ReturnAjaxWith (context, "true");
		}

		private void ReturnAjaxWith (HttpListenerContext context, string str)
		{
			byte[] buffer = Encoding.UTF8.GetBytes (str);
			context.Response.ContentType = "text/json";
			context.Response.StatusCode = (int)HttpStatusCode.OK;
			context.Response.ContentLength64 = buffer.Length;
			context.Response.OutputStream.Write (buffer, 0, buffer.Length);
			// Closing the output stream sends the response.
			context.Response.OutputStream.Close ();
		}
	}
}
