// Test helper: another user's app in a process of its own, booted as the device boots it and
// driven through its core classes by one command a line on stdin (a method of Commands and its
// argument text); each reply ends with a line holding a single ".".
using System;
using System.Reflection;

namespace Quavotix.Peer
{
	static class Program
	{
		static void Main (string[] args)
		{
			new Device.Phone ().Start (new[] { "--data", args [0], "--activity", "LoginActivity" });
			string line;
			while ((line = Console.ReadLine ()) != null && line != "quit") {
				var parts = line.Split (' ', 2);
				try {
					Console.WriteLine (typeof (Commands).GetMethod (parts [0]).Invoke (null, new object[] { parts.Length > 1 ? parts [1] : "" }));
				} catch (Exception e) {
					Console.WriteLine ("error: " + (e is TargetInvocationException ? e.InnerException : e).GetBaseException ().Message);
				}
				Console.WriteLine (".");
			}
		}
	}
}
