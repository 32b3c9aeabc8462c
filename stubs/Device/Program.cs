// Stand-in for the device: the phone as a console program reading one command a line.
using System;

namespace Device
{
	static class Program
	{
		static int Main (string[] args)
		{
			var phone = new Phone ();
			Console.WriteLine (phone.Start (args));
			string line;
			while ((line = Console.ReadLine ()) != null && line.Trim () != "quit")
				Console.WriteLine (phone.Run (line));
			return 0;
		}
	}
}
