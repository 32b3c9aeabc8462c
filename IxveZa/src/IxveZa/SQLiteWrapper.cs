using System;
using System.IO;
using SQLite;

namespace IxveZa
{
	/// <summary>
	/// Owns the app's one SQLite file, in the app's files folder.
	/// </summary>
	public class SQLiteWrapper
	{
		private const string DatabaseName = "quavotix.db";

		private static readonly Lazy<SQLiteWrapper> sInstance = new Lazy<SQLiteWrapper>(() => new SQLiteWrapper());
		private readonly object mSync = new object();
		private SQLiteConnection mConnection;

		private SQLiteWrapper()
		{
		}

		public static SQLiteWrapper Instance { get { return sInstance.Value; } }

		public SQLiteConnection Connection {
			get {
				lock (mSync) {
					if (mConnection == null) {
						mConnection = new SQLiteConnection(DatabasePath);
					}
					return mConnection;
				}
			}
		}

		/// <summary>
		/// Drops the file and starts an empty one, for a database that cannot be opened or used.
		/// </summary>
		public void Reset()
		{
			lock (mSync) {
				if (mConnection != null) {
					mConnection.Close();
					mConnection = null;
				}
				if (File.Exists(DatabasePath)) {
					File.Delete(DatabasePath);
				}
			}
		}

		private static string DatabasePath {
			get {
				var context = global::Android.App.Application.Context;
				var folder = context != null ? context.FilesDir.AbsolutePath : AppContext.BaseDirectory;
				return Path.Combine(folder, DatabaseName);
			}
		}
	}
}
