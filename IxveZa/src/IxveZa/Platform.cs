using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Preferences;

namespace IxveZa
{
	/// <summary>
	/// What the app knows of itself and of the device it runs on, read once at start.
	/// </summary>
	public static class Platform
	{
		const string DeviceIdKey = "device_id";

		public static string AppVersion { get; private set; }
		public static string DeviceId { get; private set; }
		public static string Os { get; private set; }
		public static string DeviceModel { get; private set; }

		public static Dictionary<string, string> OsDict { get; private set; }
		public static Dictionary<string, string> DeviceDict { get; private set; }
		public static Dictionary<string, string> AppDict { get; private set; }

		/// <summary>
		/// Also fills the device details. The device id is made once and kept in the default
		/// preferences, so the MQTT client id built from it stays the same across starts.
		/// </summary>
		public static void SetAppVersion (Context context)
		{
			var info = context.PackageManager.GetPackageInfo (context.PackageName, 0);
			AppVersion = info.VersionName;

			var prefs = PreferenceManager.GetDefaultSharedPreferences (context);
			DeviceId = prefs.GetString (DeviceIdKey, null);
			if (DeviceId == null) {
				DeviceId = Guid.NewGuid ().ToString ("N");
				prefs.Edit ().PutString (DeviceIdKey, DeviceId).Apply ();
			}

			Os = "Android " + Build.VERSION.Release;
			DeviceModel = Build.Manufacturer + " " + Build.Model;

			OsDict = new Dictionary<string, string> { { "name", "Android" }, { "version", Build.VERSION.Release } };
			DeviceDict = new Dictionary<string, string> { { "id", DeviceId }, { "manufacturer", Build.Manufacturer }, { "model", Build.Model } };
			AppDict = new Dictionary<string, string> { { "name", context.PackageName }, { "version", AppVersion }, { "build", info.VersionCode.ToString () } };
		}
	}
}
