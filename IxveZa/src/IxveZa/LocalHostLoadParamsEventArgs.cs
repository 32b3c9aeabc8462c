/*
 * Event data that carries a string-to-string parameter dictionary, set after construction.
 */
using System;
using System.Collections.Generic;

namespace IxveZa
{
	public class LocalHostLoadParamsEventArgs : EventArgs
	{
		public LocalHostLoadParamsEventArgs ()
		{
		}

		public Dictionary<string, string> Params { get; set; }
	}
}
