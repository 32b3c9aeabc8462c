// Stand-in for the phone's push service (the host's side of c2dm/GCM): it registers the app with the push host and hands
// each push on to the app's declared receivers.
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Runtime
{
	/// <summary>The push host is found through the setting QUAVOTIX_PUSH, else QUAVOTIX_HTTP (the backend replacement plays it).
	/// REGISTER asks it for a registration id (POST push/register) and keeps one request open (GET push/ID) down which each push
	/// comes as a JSON object of strings, broadcast as com.google.android.c2dm.intent.RECEIVE with those extras.</summary>
	static class Push
	{
		static readonly HttpClient http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

		internal static void Register () => Task.Run (async () => {
			var registration = new Intent ("com.google.android.c2dm.intent.REGISTRATION");
			StreamReader pushes = null;
			try {
				var host = new Uri (Environment.GetEnvironmentVariable ("QUAVOTIX_PUSH") ?? Environment.GetEnvironmentVariable ("QUAVOTIX_HTTP")
					?? throw new InvalidOperationException ("no push host: set QUAVOTIX_PUSH or QUAVOTIX_HTTP"));
				var reply = await http.PostAsync (new Uri (host, "push/register"), null);
				var id = await reply.EnsureSuccessStatusCode ().Content.ReadAsStringAsync ();
				var listen = await http.GetAsync (new Uri (host, "push/" + id), HttpCompletionOption.ResponseHeadersRead);
				pushes = new StreamReader (await listen.EnsureSuccessStatusCode ().Content.ReadAsStreamAsync ());
				registration.PutExtra ("registration_id", id);
			} catch (Exception e) {
				Console.Error.WriteLine ("W/Push: " + e.Message);
				registration.PutExtra ("error", "SERVICE_NOT_AVAILABLE");
			}
			Host.Post (() => Host.App.Broadcast (registration, true));
			string line;
			while (pushes != null && (line = await pushes.ReadLineAsync ()) != null) {
				var push = new Intent ("com.google.android.c2dm.intent.RECEIVE");
				foreach (var p in JsonSerializer.Deserialize<System.Collections.Generic.Dictionary<string, string>> (line))
					push.PutExtra (p.Key, p.Value);
				Host.Post (() => Host.App.Broadcast (push, true));
			}
		});
	}
}
