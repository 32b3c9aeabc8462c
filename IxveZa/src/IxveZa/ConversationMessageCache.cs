/*
 * Persists conversation messages in a SQLite table through the shared SQLiteWrapper connection and
 * keeps read receipts only in memory. Message reads and writes go straight to the database with no
 * locking of their own. Cached rows are turned back into message objects with
 * ConversationMessageBase.FromOta. Read receipts live in a nested dictionary guarded by a single
 * lock, and are never written to the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa {
	public class ConversationMessageCache {
		/// <summary>
		/// Keyed by conversation id, then by employee id, so each employee holds at most one
		/// receipt per conversation and a newer one replaces the older.
		/// </summary>
		Dictionary<string, Dictionary<int, ReadReceipt>> messageReadLookup = new Dictionary<string, Dictionary<int, ReadReceipt>>();
		object sync = new object();

		public ConversationMessageCache() {
			// If creating the table throws a SQLiteException, the wrapper is reset and creation is
			// tried once more; a second failure propagates out of the constructor.
			try {
				SQLiteWrapper.Instance.Connection.CreateTable<ConversationMessageOta_v1>();
			} catch (SQLite.SQLiteException ex) {
				// retry
				Logger.Default.Error(LogCategory.MsgCache, "Could not open cache db: {0}. Retrying...", ex.Result);
				SQLiteWrapper.Instance.Reset();
				SQLiteWrapper.Instance.Connection.CreateTable<ConversationMessageOta_v1>();
			}
		}

		public List<ConversationMessageBase> GetMessages(string cid)
		{
			// Rows come back oldest first, ordered by DateSent ascending.
			var result = SQLiteWrapper.Instance.Connection.Table<ConversationMessageOta_v1>().Where(m => m.ConversationId == cid).OrderBy(m => m.DateSent).ToList();
			return result.Select(m => ConversationMessageBase.FromOta(m)).ToList();
		}

		public void ClearCache(string cid)
		{
			SQLiteWrapper.Instance.Connection.Table<ConversationMessageOta_v1>().Delete(m => m.ConversationId == cid);
		}

		public void AddMessage(ConversationMessageBase message)
		{
			this.AddMessages (message.Conversation, new ConversationMessageBase[]{ message });
		}
		
		public void AddMessages(IConversation conversation, IEnumerable<ConversationMessageBase> messages) {
			foreach (ConversationMessageBase message in messages) {
				// notification messages are not meant for caching
				if (message.MessageType >= ConversationMessageOta_v1.Type.Notification_Render_Snapshot) {
					continue;
				}
				// Each insert has its own try, so a failing message is logged and the rest are
				// still inserted, which can leave a batch partly stored.
				try {
					ConversationMessageOta_v1 m = message.GetCacheObject();
					SQLiteWrapper.Instance.Connection.Insert(m);
				} catch (Exception ex) {
					Logger.Default.Error(LogCategory.MsgCache, "SQL insert error: {0}", ex);
				}
			}
		}
		
		public bool ContainsMessage(string cid, string mid) 
		{
			var result = SQLiteWrapper.Instance.Connection.Table<ConversationMessageOta_v1>().Where(m => m.ConversationId == cid && m.Id == mid);
			return result.Count() > 0;
		}
		
		public ConversationMessageBase GetMessage(string cid, string mid) 
		{
			var result = SQLiteWrapper.Instance.Connection.Find<ConversationMessageOta_v1>(m => m.ConversationId == cid && m.Id == mid);
			if (result == null) {
				return null;
			}
			return ConversationMessageBase.FromOta (result);
		}

		public ConversationMessageBase GetLastMessage(string cid) {
			// The row with the greatest DateSent is the last one; an empty conversation gives
			// null.
			var result = SQLiteWrapper.Instance.Connection.Table<ConversationMessageOta_v1>().Where(m => m.ConversationId == cid).OrderBy(m => m.DateSent).LastOrDefault();
			return result == null ? null : ConversationMessageBase.FromOta(result);
		}

		public ReadReceipt GetMessageRead(string cid, int eid) 
		{
			ReadReceipt r = null;
			lock (sync) {
				if (messageReadLookup.ContainsKey (cid) && messageReadLookup [cid].ContainsKey (eid)) {
					r = messageReadLookup [cid] [eid];
				}
			}
			return r;
		}

		public List<ReadReceipt> GetMessageReads(string cid) 
		{
			var reads = new List<ReadReceipt> ();
			lock (sync) {
				if (messageReadLookup.ContainsKey (cid)) {
					// create a copy to keep thread safe
					var d = messageReadLookup[cid];
					// The list is built under the lock, so callers can iterate it without holding
					// the lock.
					reads = d.ToList ().Select (k => k.Value).ToList ();

				}
			}
			return reads;
		}

		public void AddMessageReads(IConversation conversation, IEnumerable<ReadReceipt> receipts) 
		{
			lock (sync) {
				foreach (ReadReceipt r in receipts) {
					if (messageReadLookup.ContainsKey (conversation.Id)) {
						messageReadLookup [conversation.Id] [r.EmployeeId] = r;
					} else {
						messageReadLookup [conversation.Id] = new Dictionary<int, ReadReceipt> ();
						messageReadLookup [conversation.Id] [r.EmployeeId] = r;
					}
				}
			}
		}
	}
}
