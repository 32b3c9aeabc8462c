using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Quavotix.Tests
{
	/// <summary>
	/// Another user's app (the Quavotix.Peer helper) against the in-process app's backend.
	/// </summary>
	public sealed class Peer : IDisposable
	{
		readonly Process process;

		/// <summary>
		/// Each peer has its own new data folder and talks to the in-process app's HTTP and MQTT
		/// ports.
		/// </summary>
		public Peer (string email)
		{
			var start = new ProcessStartInfo ("dotnet", $"\"{Path.Combine (AppContext.BaseDirectory, "Quavotix.Peer.dll")}\" \"{Phones.NewDataFolder ()}\"") {
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.Environment ["QUAVOTIX_HTTP"] = $"http://127.0.0.1:{App.Backend.HttpPort}/";
			start.Environment ["QUAVOTIX_MQTT"] = $"tcp://127.0.0.1:{App.Backend.MqttPort}";
			process = Process.Start (start);
			// Standard error is drained so that a full pipe cannot block the helper.
			process.ErrorDataReceived += delegate { };
			process.BeginErrorReadLine ();
			// Signs in with the code the backend last issued for this address.
			Do ("requestcode " + email);
			Do ("login " + email + " " + App.Backend.LastLoginCode (email));
		}

		/// <summary>
		/// One command; returns its reply.
		/// </summary>
		public string Do (string command)
		{
			process.StandardInput.WriteLine (command);
			var reply = new StringBuilder ();
			string line;
			// A reply ends at a line holding only "."; a null line means the helper has exited.
			while ((line = process.StandardOutput.ReadLine ()) != null && line != ".")
				reply.AppendLine (line);
			var text = reply.ToString ().Trim ();
			if (text.StartsWith ("error: "))
				throw new InvalidOperationException (command + ": " + text);
			return text;
		}

		public void Dispose ()
		{
			// A helper that has not quit within ten seconds is killed.
			process.StandardInput.WriteLine ("quit");
			if (!process.WaitForExit (10000))
				process.Kill ();
			process.Dispose ();
		}
	}
}
