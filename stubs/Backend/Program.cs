// The replacement backend (a stand-in for the product's server): it keeps everything in memory,
// seeded from a JSON file. Usage: Backend [--seed seed.json] [--http 8080] [--mqtt 1883] [--build-expired]
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Quavotix.Backend;

string seed = Path.Combine (AppContext.BaseDirectory, "seed.json");
int http = 8080, mqtt = 1883;
bool expired = false;
for (int i = 0; i < args.Length; i++) {
	switch (args[i]) {
	case "--seed" when i + 1 < args.Length: seed = args[++i]; break;
	case "--http" when i + 1 < args.Length: http = int.Parse (args[++i]); break;
	case "--mqtt" when i + 1 < args.Length: mqtt = int.Parse (args[++i]); break;
	case "--build-expired": expired = true; break;
	default:
		Console.Error.WriteLine ("usage: Backend [--seed seed.json] [--http 8080] [--mqtt 1883] [--build-expired]");
		return 2;
	}
}

using var server = BackendServer.Start (seed, http, mqtt);
server.BuildExpired = expired;
var done = new TaskCompletionSource ();
using var onInt = PosixSignalRegistration.Create (PosixSignal.SIGINT, c => { c.Cancel = true; done.TrySetResult (); });
using var onTerm = PosixSignalRegistration.Create (PosixSignal.SIGTERM, c => { c.Cancel = true; done.TrySetResult (); });
Console.WriteLine ($"backend: http 127.0.0.1:{server.HttpPort} mqtt 127.0.0.1:{server.MqttPort}");
done.Task.Wait ();
return 0;
