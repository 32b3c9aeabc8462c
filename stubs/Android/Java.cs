// Stand-in for the Android host: the Java base object and files.
namespace Java.Lang
{
	/// <summary>Base of the host's objects; wraps a string or int the way Xamarin converts them (e.g. View.Tag).</summary>
	public class Object
	{
		object value;

		public static implicit operator Object (string value) => value == null ? null : new Object { value = value };
		public static implicit operator Object (int value) => new Object { value = value };
		public static explicit operator string (Object o) => o?.ToString ();
		public static explicit operator int (Object o) => (int)o.value;

		public override bool Equals (object obj) => value == null ? base.Equals (obj) : value.Equals (obj is Object o ? o.value : obj);
		public override int GetHashCode () => value?.GetHashCode () ?? base.GetHashCode ();
		public override string ToString () => value?.ToString () ?? GetType ().FullName;
	}
}

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		readonly string path;

		public File (string pathname) { path = pathname; }
		public File (File parent, string child) { path = System.IO.Path.Combine (parent.path, child); }
		public string Path => path;
		public string AbsolutePath => System.IO.Path.GetFullPath (path);
		public bool Exists () => System.IO.File.Exists (path) || System.IO.Directory.Exists (path);
		public bool Mkdirs () => !Exists () && System.IO.Directory.CreateDirectory (path).Exists;
	}

	public class FileDescriptor : Java.Lang.Object
	{
	}
}
