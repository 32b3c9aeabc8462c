// The replacement backend (a stand-in for the product's server): it keeps everything in memory,
// seeded from a JSON file. This file runs its HTTP API (on 127.0.0.1) and its MQTT broker.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Server;

namespace Quavotix.Backend
{
	public sealed partial class BackendServer : IDisposable
	{
		static readonly JsonSerializerOptions Json = new () { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public Store Store { get; }
		public int HttpPort { get; private set; }
		public int MqttPort { get; private set; }
		public bool BuildExpired { get; set; }
		public MqttServer Mqtt { get; private set; }
		WebApplication web;

		BackendServer (Store store) => Store = store;

		// Port 0 picks a free port; HttpPort/MqttPort tell which.
		public static BackendServer Start (string seedPath, int httpPort, int mqttPort)
		{
			var s = new BackendServer (Store.Load (seedPath));
			s.StartAsync (httpPort, mqttPort).GetAwaiter ().GetResult ();
			return s;
		}

		public string LastLoginCode (string email)
		{
			email = email.Trim ().ToLowerInvariant ();
			lock (Store)
				return Store.LoginCodes.LastOrDefault (c => c.Email == email)?.Code;
		}

		async Task StartAsync (int httpPort, int mqttPort)
		{
			var f = new MqttServerFactory ();
			MqttPort = mqttPort != 0 ? mqttPort : FreePort ();
			Mqtt = f.CreateMqttServer (f.CreateServerOptionsBuilder ().WithDefaultEndpoint ()
				.WithDefaultEndpointBoundIPAddress (IPAddress.Loopback)
				.WithDefaultEndpointBoundIPV6Address (IPAddress.None)
				.WithDefaultEndpointPort (MqttPort).Build ());
			await Mqtt.StartAsync ();

			var b = WebApplication.CreateSlimBuilder ();
			b.Logging.SetMinimumLevel (LogLevel.Warning);
			b.WebHost.ConfigureKestrel (o => o.Listen (IPAddress.Loopback, httpPort));
			web = b.Build ();
			web.Use (Guard);
			Map ();
			await web.StartAsync ();
			HttpPort = new Uri (web.Urls.First ()).Port;
		}

		static int FreePort ()
		{
			var l = new TcpListener (IPAddress.Loopback, 0);
			l.Start ();
			int port = ((IPEndPoint) l.LocalEndpoint).Port;
			l.Stop ();
			return port;
		}

		// Refuses everything when the build is expired and turns a ClemError into the error reply.
		async Task Guard (HttpContext c, RequestDelegate next)
		{
			try {
				if (BuildExpired && (c.Request.Path.StartsWithSegments ("/v1") || c.Request.Path.StartsWithSegments ("/v2")))
					throw new ClemError ("CLEM_BUILD_EXPIRED");
				await next (c);
			} catch (ClemError e) {
				c.Response.StatusCode = e.Status;
				c.Response.Headers["Clem-Response"] = "true";
				await c.Response.WriteAsJsonAsync (new { type = "error", message = e.Message, data = (object) null }, Json);
			}
		}

		static IResult Ok (object data) => Results.Json (new { type = "success", message = "OK", data }, Json);

		static async Task<JsonElement> Body (HttpContext c)
		{
			try {
				using var doc = await JsonDocument.ParseAsync (c.Request.Body);
				return doc.RootElement.Clone ();
			} catch (JsonException) {
				throw new ClemError ("CLEM_INVALID_PARAMETERS");
			}
		}

		static string Str (JsonElement body, string name)
		{
			if (body.ValueKind == JsonValueKind.Object && body.TryGetProperty (name, out var v)
			    && v.ValueKind == JsonValueKind.String && v.GetString ().Trim () != "")
				return v.GetString ().Trim ();
			throw new ClemError ("CLEM_INVALID_PARAMETERS");
		}

		static string Email (JsonElement body, string name) => Str (body, name).ToLowerInvariant ();

		// For endpoints that need a user: the Session-Token request header.
		public User RequireUser (HttpContext c) =>
			Store.UserByToken (c.Request.Headers["Session-Token"].FirstOrDefault ()) ?? throw new ClemError ("CLEM_NO_USER");

		IResult SignedIn (HttpContext c, string email)
		{
			var user = Store.SignIn (email, out bool isNew);
			c.Response.Headers["Session-Token"] = user.SessionToken;
			// Coworkers' apps learn that this person can now be called.
			if (isNew)
				Publish (user.Employee.Id, EmployeeType, user.Employee.Id, Update, Store.CompaniesSeeing (new[] { user.Employee.Id }));
			return Ok (new { user, employee = user.Employee, @new = isNew });
		}

		async Task<IResult> OAuth (HttpContext c)
		{
			var body = await Body (c);
			var email = Email (body, "email_address");
			var token = Str (body, "access_token");
			Store.CompanyFor (email);
			// The device stand-in's AccountManager hands out this token.
			if (!string.Equals (token, "device-token:" + email, StringComparison.OrdinalIgnoreCase))
				throw new ClemError ("CLEM_WRONG_CREDENTIALS");
			return SignedIn (c, email);
		}

		void Map ()
		{
			web.MapPost ("/v1/probe", async (HttpContext c) => {
				var email = Email (await Body (c), "email");
				return Ok (new { user_exists = Store.UserByEmail (email) != null });
			});

			web.MapPost ("/v1/logincode", async (HttpContext c) => {
				var email = Email (await Body (c), "email");
				Store.CompanyFor (email);
				var lc = Store.NewLoginCode (email);
				// Stands in for the mail service.
				Console.WriteLine ($"mail to {email}: your code is {lc.Code}, or open https://app.loginhost.example/logincode?code={lc.Code}");
				return Ok (new { receipt_token = lc.Receipt });
			});

			web.MapPost ("/v1/logincode/login", async (HttpContext c) => {
				var body = await Body (c);
				var email = Email (body, "email");
				if (!Store.UseLoginCode (email, Str (body, "receipt"), Str (body, "code")))
					throw new ClemError ("CLEM_WRONG_CREDENTIALS");
				return SignedIn (c, email);
			});

			web.MapPost ("/v1/oauth_signup", (Delegate) OAuth);
			web.MapPost ("/v1/oauth_login", (Delegate) OAuth);
			MapDirectory ();
			MapMessaging ();
			MapVoip ();
			MapPush ();
		}

		// Publishes on the broker as the server.
		Task Inject (string topic, string payload) =>
			Mqtt.InjectApplicationMessage (new InjectedMqttApplicationMessage (new MqttApplicationMessageBuilder ().WithTopic (topic).WithPayload (payload).Build ()));

		// The endpoints of each area, in files of their own.
		partial void MapDirectory ();
		partial void MapMessaging ();
		partial void MapVoip ();
		partial void MapPush ();

		public void Stop ()
		{
			web?.StopAsync ().GetAwaiter ().GetResult ();
			(web as IDisposable)?.Dispose ();
			web = null;
			Mqtt?.StopAsync ().GetAwaiter ().GetResult ();
			Mqtt?.Dispose ();
			Mqtt = null;
		}

		public void Dispose () => Stop ();
	}
}
