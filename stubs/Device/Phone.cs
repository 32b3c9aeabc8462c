// Stand-in for the device: boots the app on the Android stand-in, takes touches as text commands and prints the top screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Device
{
	/// <summary>One phone per process (the app keeps statics). Start boots it; Run takes one command and returns the screen after it.</summary>
	public sealed class Phone
	{
		const string AppAssemblyName = "QuavotixAndroid";
		static int booted;

		/// <summary>args: --data DIR [--account NAME@DOMAIN]... [--contact "First Last|email|phone"]... [--activity NAME]. Returns the first screen.</summary>
		public string Start (string[] args)
		{
			if (Interlocked.Exchange (ref booted, 1) == 1)
				throw new InvalidOperationException ("one phone per process: the app keeps statics");
			string activity = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
				switch (args [i]) {
				case "--data": Host.DataDir = args [i + 1]; break;
				case "--account": Host.Accounts.Add (args [i + 1]); break;
				case "--contact": Host.Contacts.Add (args [i + 1]); break;
				case "--activity": activity = args [i + 1]; break;
				default: throw new ArgumentException ("unknown option " + args [i]);
				}
			System.IO.Directory.CreateDirectory (Host.DataDir);
			// The app's isolated storage (its caches) lives in the device's data folder.
			Environment.SetEnvironmentVariable ("XDG_DATA_HOME", System.IO.Path.GetFullPath (Host.DataDir));
			var app = Host.AppAssembly = Assembly.Load (AppAssemblyName);
			var types = app.GetTypes ();
			var appType = types.Single (t => t.GetCustomAttribute<ApplicationAttribute> () != null);
			var manifest = XElement.Load (System.IO.Path.Combine (AppContext.BaseDirectory, "AndroidManifest.xml"));
			Host.Package = (string)manifest.Attribute ("package");
			Host.VersionName = (string)manifest.Attribute (Host.AndroidNs + "versionName");
			Host.VersionCode = (int?)manifest.Attribute (Host.AndroidNs + "versionCode") ?? 0;
			Host.R = app.GetType (appType.Namespace + ".Resource");
			ResourceIdManager.UpdateIdValues ();
			app.GetType ("Java.Interop.__TypeRegistrations")?.GetMethod ("RegisterPackages", BindingFlags.Public | BindingFlags.Static)?.Invoke (null, null);
			var launch = types.FirstOrDefault (t => typeof (Activity).IsAssignableFrom (t) && (activity == null
					? t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true : t.Name == activity || t.FullName == activity))
				?? throw new ArgumentException ("no activity " + (activity ?? "marked MainLauncher"));
			Host.Main.Call (() => {
				Host.App = (Application)Activator.CreateInstance (appType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null,
					new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
				Host.App.OnCreate ();
				return 0;
			});
			Host.Post (() => Host.Start (new Intent (Intent.ActionMain) { Component = launch }));
			Settle ();
			return Host.Main.Call (Screen);
		}

		/// <summary>One command (screen, tap ID [N], type ID TEXT, back, dialog BUTTON|N, open URL, wait MS); returns what happened and the screen.</summary>
		public string Run (string command)
		{
			var p = command.Trim ().Split (' ', 3, StringSplitOptions.RemoveEmptyEntries);
			string said = null;
			if (p.Length == 0 || p [0] == "screen") {
			} else if (p [0] == "wait" && p.Length > 1 && int.TryParse (p [1], out var ms))
				Thread.Sleep (ms);
			else
				said = Host.Main.Call (() => {
					try {
						return Do (p);
					} catch (Exception e) {
						Console.Error.WriteLine ("E/AndroidRuntime: FATAL EXCEPTION: main\n" + e);
						return "crash: " + e.GetType ().Name + ": " + e.Message;
					}
				});
			Settle ();
			return (said == null ? "" : said + "\n") + Host.Main.Call (Screen);
		}

		/// <summary>Waits until the main thread has had nothing to do for 300 ms (at most 10 s).</summary>
		static void Settle ()
		{
			var all = System.Diagnostics.Stopwatch.StartNew ();
			var quiet = System.Diagnostics.Stopwatch.StartNew ();
			while (quiet.ElapsedMilliseconds < 300 && all.ElapsedMilliseconds < 10000) {
				Thread.Sleep (20);
				if (Host.Main.Busy || ThreadPool.PendingWorkItemCount > 0)
					quiet.Restart ();
			}
		}

		static string Do (string[] p)
		{
			var top = Host.Top;
			var dialog = Host.Dialogs.LastOrDefault ();
			switch (p [0]) {
			case "tap" when p.Length > 1:
			case "type" when p.Length > 2: {
				if (dialog != null)
					return "a dialog is open: nothing happened";
				// "ID@N": the view ID inside row N of a shown list.
				var at = p [1].Split ('@');
				var v = at.Length == 2 && int.TryParse (at [1], out var row)
					? Rows (top?.decor, row).Select (r => Find (r, at [0])).FirstOrDefault (f => f != null) : Find (top?.decor, p [1]);
				if (v == null)
					return "no view " + p [1] + " on screen";
				if (!v.Enabled)
					return p [1] + " is disabled: nothing happened";
				if (p [0] == "type") {
					if (!(v is EditText t))
						return p [1] + " is not a text field";
					t.Text = p [2];
				} else if (p.Length > 2) {
					if (!(v is ListView l) || !int.TryParse (p [2], out var n) || n < 0 || n >= l.children.Count)
						return "no row " + p [2] + " in " + p [1];
					l.PerformItemClick (n);
				} else
					v.PerformClick ();
				return null;
			}
			case "back":
				if (dialog == null)
					top?.OnBackPressed ();
				else if (dialog.cancelable)
					dialog.Dismiss ();
				else
					return "the dialog cannot be cancelled: nothing happened";
				return null;
			case "dialog" when p.Length > 1: {
				if (dialog == null)
					return "no dialog";
				var which = p [1] == "positive" ? -1 : p [1] == "negative" ? -2 : p [1] == "neutral" ? -3
					: int.TryParse (p [1], out var n) ? n : dialog.buttons.FirstOrDefault (b => string.Equals (b.Value.text, string.Join (" ", p.Skip (1)), StringComparison.OrdinalIgnoreCase)).Key;
				if (which < 0 ? !dialog.buttons.ContainsKey (which) : dialog.items == null || which >= dialog.items.Length)
					return "the dialog has no " + p [1];
				dialog.Press (which);
				return null;
			}
			case "open" when p.Length > 1:
				Host.Start (new Intent (Intent.ActionView, Android.Net.Uri.Parse (p [1])));
				return null;
			default:
				return "commands: screen, tap ID [ROW], type ID TEXT (ID@ROW: inside a list row), back, dialog positive|negative|neutral|TEXT|N, open URL, wait MS, quit";
			}
		}

		/// <summary>Row n of each shown list.</summary>
		static IEnumerable<View> Rows (View v, int n) => v == null || v.Visibility != ViewStates.Visible ? Enumerable.Empty<View> ()
			: v is ListView l ? l.children.Skip (n).Take (1) : (v as ViewGroup)?.children.SelectMany (c => Rows (c, n)) ?? Enumerable.Empty<View> ();

		/// <summary>The shown view with that id name, or null.</summary>
		static View Find (View v, string idName)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				return null;
			if (v.id != 0 && Host.NameOf (v.id).name == idName)
				return v;
			return (v as ViewGroup)?.children.Select (c => Find (c, idName)).FirstOrDefault (f => f != null);
		}

		/// <summary>The top activity's shown views (id, type, text), list rows, open dialogs, and toasts and outside intents since the last screen.</summary>
		static string Screen ()
		{
			var s = new StringBuilder ();
			var top = Host.Top;
			s.AppendLine (top == null ? "(no activity: home screen)" : "== " + top.GetType ().Name);
			if (top != null)
				Print (top.decor, s);
			foreach (var d in Host.Dialogs)
				s.AppendLine ($"dialog: {Quote (d.title)}{(d.title != null && d.message != null ? " " : "")}{Quote (d.message)}"
					+ string.Concat (d.buttons.Select (b => $" [{(b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral")}: {b.Value.text}]"))
					+ string.Concat ((d.items ?? new string[0]).Select ((t, i) => $" [{i}: {t}]")));
			Host.Notes.ForEach (n => s.AppendLine (n));
			Host.Notes.Clear ();
			return s.ToString ().TrimEnd ();
		}

		static void Print (View v, StringBuilder s)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			var id = v.id == 0 ? null : Host.NameOf (v.id).name;
			var text = (v as TextView)?.Text;
			if (id != null || !string.IsNullOrEmpty (text))
				s.AppendLine ($"{id ?? "-"} {v.GetType ().Name}{(text == null ? "" : " " + Quote (text))}{(v.Enabled ? "" : " [disabled]")}{(v.Selected ? " [selected]" : "")}");
			if (v is ListView l) {
				for (int i = 0; i < l.children.Count; i++)
					s.AppendLine ($"  {i}: {string.Join (" | ", Texts (l.children [i]))}");
			} else if (v is ViewGroup g)
				g.children.ForEach (c => Print (c, s));
		}

		static IEnumerable<string> Texts (View v) => v.Visibility != ViewStates.Visible ? Enumerable.Empty<string> ()
			: v is TextView t ? new[] { t.Text } : (v as ViewGroup)?.children.SelectMany (Texts) ?? Enumerable.Empty<string> ();

		static string Quote (string t) => t == null ? "" : "\"" + t.Replace ("\n", "\\n") + "\"";
	}
}
