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
		static Type launcher;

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
			launcher = types.FirstOrDefault (t => typeof (Activity).IsAssignableFrom (t) && t.GetCustomAttribute<ActivityAttribute> ()?.MainLauncher == true);
			var launch = (activity == null ? launcher : types.FirstOrDefault (t => typeof (Activity).IsAssignableFrom (t) && (t.Name == activity || t.FullName == activity)))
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

		/// <summary>One command (see Do, and wait MS); returns what happened and the screen.</summary>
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
			var top = Host.AtHome ? null : Host.Top;
			var dialog = Host.AtHome ? null : Host.Dialogs.LastOrDefault ();
			switch (p [0]) {
			case "tap" when p.Length > 1:
			case "type" when p.Length > 2: {
				// An open dialog takes the touches: only its own views are reached.
				var root = dialog == null ? top?.decor : dialog.view;
				if (dialog != null && root == null)
					return "a dialog is open: nothing happened";
				// "ID@N": the view ID inside row N of a shown list or grid; "ID#N": the view printed as ID#N, after N others with that id.
				var at = p [1].Split ('@', '#');
				var v = at.Length != 2 || !int.TryParse (at [1], out var k) ? Find (root, p [1])
					: p [1].Contains ('@') ? Rows (root, k).Select (r => Find (r, at [0])).FirstOrDefault (f => f != null)
					: Shown (root).Where (f => f.id != 0 && Host.NameOf (f.id).name == at [0]).ElementAtOrDefault (k);
				if (v == null)
					return "no view " + p [1] + " on screen";
				if (!v.Enabled)
					return p [1] + " is disabled: nothing happened";
				if (p [0] == "type") {
					if (!(v is EditText t))
						return p [1] + " is not a text field";
					t.Text = p [2];
				} else if (p.Length > 2) {
					if (!(v is AdapterView l) || !int.TryParse (p [2], out var n) || n < 0 || n >= l.RowCount)
						return "no row " + p [2] + " in " + p [1];
					l.PerformItemClick (n);
				} else
					v.PerformClick ();
				return null;
			}
			case "home":
				Host.Home ();
				return null;
			case "launcher":
				Host.Launch (launcher);
				return null;
			case "notification" when p.Length > 1: {
				if (!int.TryParse (p [1], out var id) || !Host.Notifications.TryGetValue (id, out var note))
					return "no notification " + p [1];
				if (note.autoCancel)
					Host.Notifications.Remove (id);
				Host.Start (note.contentIntent.intent);
				return null;
			}
			case "answer" when p.Length > 1: {
				// The outside app (gallery, camera, crop) gives back the named picture: written where the request's
				// output extra says, or else as the picked picture's content Uri.
				var (intent, caller, code) = Host.Asked;
				var file = System.IO.Path.GetFullPath (string.Join (" ", p.Skip (1)));
				if (caller == null)
					return "no outside request to answer";
				if (!System.IO.File.Exists (file))
					return "no file " + file;
				Intent data = null;
				if (intent.Extra (Android.Provider.MediaStore.ExtraOutput) is Android.Net.Uri output)
					System.IO.File.Copy (file, output.uri.LocalPath, true);
				else {
					if (!Host.Media.Contains (file))
						Host.Media.Add (file);
					data = new Intent ().SetData (Android.Net.Uri.Parse (ContentResolver.MediaUri + (Host.Media.IndexOf (file) + 1)));
				}
				Host.Asked = default;
				if (!caller.destroyed)
					caller.OnActivityResult (code, Result.Ok, data);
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
				return "commands: screen, tap ID [ROW], type ID TEXT (ID@ROW: inside a list row, ID#N: as printed), back, dialog positive|negative|neutral|TEXT|N, "
					+ "open URL, home, launcher, notification ID, answer FILE, wait MS, quit";
			}
		}

		/// <summary>Row n of each shown list or grid.</summary>
		static IEnumerable<View> Rows (View v, int n) => v == null || v.Visibility != ViewStates.Visible ? Enumerable.Empty<View> ()
			: IsList (v) ? ((ViewGroup)v).children.Skip (n).Take (1) : (v as ViewGroup)?.children.SelectMany (c => Rows (c, n)) ?? Enumerable.Empty<View> ();

		static bool IsList (View v) => v is ListView || v is GridView;

		/// <summary>The shown views in the order the screen prints them (a list's or grid's rows are printed as its rows).</summary>
		static IEnumerable<View> Shown (View v) => v == null || v.Visibility != ViewStates.Visible ? Enumerable.Empty<View> ()
			: new[] { v }.Concat (IsList (v) ? Enumerable.Empty<View> () : (v as ViewGroup)?.children.SelectMany (Shown) ?? Enumerable.Empty<View> ());

		/// <summary>The shown view with that id name, or null.</summary>
		static View Find (View v, string idName)
		{
			if (v == null || v.Visibility != ViewStates.Visible)
				return null;
			if (v.id != 0 && Host.NameOf (v.id).name == idName)
				return v;
			return (v as ViewGroup)?.children.Select (c => Find (c, idName)).FirstOrDefault (f => f != null);
		}

		/// <summary>The top activity's shown views (id, type, text), list rows, open dialogs with their own views, and toasts,
		/// notifications and outside intents since the last screen.</summary>
		static string Screen ()
		{
			var s = new StringBuilder ();
			var top = Host.AtHome ? null : Host.Top;
			s.AppendLine (Host.AtHome ? "(home screen)" : top == null ? "(no activity: home screen)" : "== " + top.GetType ().Name);
			if (top != null)
				Print (top.decor, s, new Dictionary<string, int> ());
			foreach (var d in top == null ? new List<AlertDialog> () : Host.Dialogs) {
				s.AppendLine ($"dialog: {Quote (d.title)}{(d.title != null && d.message != null ? " " : "")}{Quote (d.message)}"
					+ string.Concat (d.buttons.Select (b => $" [{(b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral")}: {b.Value.text}]"))
					+ string.Concat ((d.items ?? new string[0]).Select ((t, i) => $" [{i}: {t}]")));
				if (d.view != null)
					Print (d.view, s, new Dictionary<string, int> ());
			}
			Host.Notes.ForEach (n => s.AppendLine (n));
			Host.Notes.Clear ();
			return s.ToString ().TrimEnd ();
		}

		/// <summary>A view whose id was printed before on the screen is printed as ID#N, after N others.</summary>
		static void Print (View v, StringBuilder s, Dictionary<string, int> seen)
		{
			if (v.Visibility != ViewStates.Visible)
				return;
			var id = v.id == 0 ? null : Host.NameOf (v.id).name;
			if (id != null) {
				seen [id] = seen.GetValueOrDefault (id, -1) + 1;
				if (seen [id] > 0)
					id += "#" + seen [id];
			}
			var text = (v as TextView)?.Text;
			var size = (v as ImageView)?.image is Android.Graphics.Bitmap b ? $" [{b.Width}x{b.Height}]" : "";
			if (id != null || !string.IsNullOrEmpty (text + size))
				s.AppendLine ($"{id ?? "-"} {v.GetType ().Name}{(text == null ? "" : " " + Quote (text))}{size}{(v.Enabled ? "" : " [disabled]")}{(v.Selected ? " [selected]" : "")}");
			if (IsList (v)) {
				var rows = ((ViewGroup)v).children;
				for (int i = 0; i < rows.Count; i++)
					s.AppendLine ($"  {i}: {string.Join (" | ", Texts (rows [i]))}");
			} else if (v is ViewGroup g)
				g.children.ForEach (c => Print (c, s, seen));
		}

		static IEnumerable<string> Texts (View v) => v.Visibility != ViewStates.Visible ? Enumerable.Empty<string> ()
			: v is TextView t ? new[] { t.Text } : (v as ViewGroup)?.children.SelectMany (Texts) ?? Enumerable.Empty<string> ();

		static string Quote (string t) => t == null ? "" : "\"" + t.Replace ("\n", "\\n") + "\"";
	}
}
