/*
 * Sends WebView JavaScript console messages to the Android debug log under one tag and marks each
 * one as handled.
 */
using Android.Webkit;
using Android.Util;

namespace Quavotix.Android
{
	class DebugableChromeClient : WebChromeClient
	{
		public DebugableChromeClient ()
		{
		}

		public override bool OnConsoleMessage (ConsoleMessage cm)
		{
			Log.Debug ("QUAVOTIX", cm.Message () + " -- From line " + cm.LineNumber () + " of " + cm.SourceId ());
			return true;
		}
	}
}
