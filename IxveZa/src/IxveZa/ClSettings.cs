using System;
using System.Collections.Generic;
using Android.Content;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// The app's stored settings. They save themselves: every setter, and every change to one of
	/// the sets, writes the whole object to the app's private preferences.
	/// </summary>
	[JsonObject (MemberSerialization.OptIn)]
	public sealed class ClSettings
	{
		const string PrefsName = "quavotix_data";
		const string PrefsKey = "settings";

		static readonly object sync = new object ();
		static ClSettings instance;

		/// <summary>
		/// A set whose changes are saved at once.
		/// </summary>
		public class SavedSet : HashSet<string>
		{
			/// <summary>
			/// These hide the base methods. Changes made through a HashSet or ISet reference, or by
			/// Remove or Clear, are not saved.
			/// </summary>
			public new bool Add (string item)
			{
				var added = base.Add (item);
				// Saves even when the item was already present.
				Instance.Save ();
				return added;
			}

			public new void UnionWith (IEnumerable<string> other)
			{
				base.UnionWith (other);
				Instance.Save ();
			}
		}

		public static ClSettings Instance {
			get {
				lock (sync) {
					if (instance == null) {
						// Loaded lazily on first access, under the lock. A missing key or a JSON
						// null gives fresh defaults.
						var json = Prefs.GetString (PrefsKey, null);
						instance = (json == null ? null : Serializer.DeserializeObject<ClSettings> (json)) ?? new ClSettings ();
					}
					return instance;
				}
			}
		}

		static ISharedPreferences Prefs {
			get { return Android.App.Application.Context.GetSharedPreferences (PrefsName, FileCreationMode.Private); }
		}

		void Save ()
		{
			// Commit writes synchronously. Holding the lock keeps concurrent saves from
			// interleaving.
			lock (sync)
				Prefs.Edit ().PutString (PrefsKey, Serializer.SerializeObject (this)).Commit ();
		}

		T Set<T> (ref T field, T value)
		{
			// Saves even when the value is unchanged. Every setter writes the whole object.
			field = value;
			Save ();
			return value;
		}

		[JsonProperty] string loginCodeEmail;
		[JsonProperty] string loginCodeReceiptToken;
		[JsonProperty] string encryptedUser;
		[JsonProperty] ClEmployee employee;
		[JsonProperty] ClUserActivity userActivity = new ClUserActivity ();
		[JsonProperty] int messageLogLastUnreadCount;
		[JsonProperty] SavedSet invitedEmails = new SavedSet ();
		[JsonProperty] SavedSet viewsSeen = new SavedSet ();

		public string LoginCodeEmail { get { return loginCodeEmail; } set { Set (ref loginCodeEmail, value); } }
		public string LoginCodeReceiptToken { get { return loginCodeReceiptToken; } set { Set (ref loginCodeReceiptToken, value); } }
		public string EncryptedUser { get { return encryptedUser; } set { Set (ref encryptedUser, value); } }
		public ClEmployee Employee { get { return employee; } set { Set (ref employee, value); } }
		/// <summary>
		/// There is no setter. Changes inside this object are stored only by the next save
		/// triggered elsewhere.
		/// </summary>
		public ClUserActivity UserActivity { get { return userActivity; } }
		public int MessageLogLastUnreadCount { get { return messageLogLastUnreadCount; } set { Set (ref messageLogLastUnreadCount, value); } }
		public SavedSet InvitedEmails { get { return invitedEmails; } }
		public SavedSet ViewsSeen { get { return viewsSeen; } }

		/// <summary>
		/// Wipes every setting, in memory and on disk.
		/// </summary>
		public void Clear ()
		{
			lock (sync) {
				// References to the old object go stale. Changes to its sets then save this new
				// instance, not the old data.
				instance = new ClSettings ();
				instance.Save ();
			}
		}
	}
}
