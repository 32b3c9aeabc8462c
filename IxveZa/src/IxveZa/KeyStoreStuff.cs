using System;
using System.Security.Cryptography;
using Android.Content;

namespace IxveZa
{
	/// <summary>
	/// Holds the app's storage key in its own private preferences file, apart from the settings
	/// it protects. Deleting the key leaves everything encrypted with it unreadable.
	/// </summary>
	public class KeyStoreStuff
	{
		const string PrefsName = "keystore";
		const string KeyName = "StorageKey";

		ISharedPreferences mPrefs;

		public void Init (Context context)
		{
			mPrefs = context.GetSharedPreferences (PrefsName, FileCreationMode.Private);
		}

		/// <summary>
		/// The 256-bit key, made on first use.
		/// </summary>
		internal byte[] GetKey ()
		{
			var stored = mPrefs.GetString (KeyName, null);
			if (stored != null)
				return Convert.FromBase64String (stored);

			var key = RandomNumberGenerator.GetBytes (32);
			mPrefs.Edit ().PutString (KeyName, Convert.ToBase64String (key)).Commit ();
			return key;
		}

		internal void DeleteKey ()
		{
			mPrefs.Edit ().Remove (KeyName).Commit ();
		}
	}
}
