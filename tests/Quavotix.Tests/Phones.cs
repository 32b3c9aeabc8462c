using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Quavotix.Backend;

namespace Quavotix.Tests
{
	/// <summary>
	/// The backend replacement, started once for the tests, and phones run as their own processes
	/// against it, each with its own data folder.
	/// </summary>
	public static class Phones
	{
		public static readonly BackendServer Backend = BackendServer.Start (Path.Combine (AppContext.BaseDirectory, "seed.json"), 0, 0);

		public static string NewDataFolder ()
		{
			var dir = Path.Combine (Path.GetTempPath (), "quavotix-test-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			return dir;
		}

		/// <summary>
		/// Starts the phone, types the commands and quits; returns everything it printed.
		/// </summary>
		public static string Run (string dataFolder, string options, params string[] commands)
		{
			var start = new ProcessStartInfo ("dotnet", $"\"{Path.Combine (AppContext.BaseDirectory, "Device.dll")}\" --data \"{dataFolder}\" {options}") {
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.Environment ["QUAVOTIX_HTTP"] = $"http://127.0.0.1:{Backend.HttpPort}/";
			start.Environment ["QUAVOTIX_MQTT"] = $"tcp://127.0.0.1:{Backend.MqttPort}";
			using (var phone = Process.Start (start)) {
				phone.ErrorDataReceived += delegate { };
				phone.BeginErrorReadLine ();
				foreach (var command in commands.Append ("quit"))
					phone.StandardInput.WriteLine (command);
				var output = phone.StandardOutput.ReadToEndAsync ();
				if (!phone.WaitForExit (60000)) {
					phone.Kill ();
					throw new TimeoutException ("the phone did not quit");
				}
				return output.Result;
			}
		}

		/// <summary>
		/// The last screen a run printed.
		/// </summary>
		public static string LastScreen (string output)
		{
			return output.Substring (output.LastIndexOf ("== ", StringComparison.Ordinal));
		}
	}
}
