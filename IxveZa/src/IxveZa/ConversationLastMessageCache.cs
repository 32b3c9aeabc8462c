using System;

namespace IxveZa
{
	/// <summary>
	/// Keeps the processed (decrypted, validated) last message of each conversation in the table
	/// "last_messages", so an inbox reload need not decrypt it again.
	/// </summary>
	public class ConversationLastMessageCache
	{
		public ConversationLastMessageCache()
		{
			try {
				SQLiteWrapper.Instance.Connection.CreateTable<ConversationLastMessageSql_v1>();
			} catch (SQLite.SQLiteException ex) {
				Logger.Default.Error(LogCategory.MsgCache, "Could not open cache db: {0}. Retrying...", ex.Result);
				SQLiteWrapper.Instance.Reset();
				SQLiteWrapper.Instance.Connection.CreateTable<ConversationLastMessageSql_v1>();
			}
		}

		/// <summary>
		/// Null unless the stored last message of the conversation is this one.
		/// </summary>
		public ConversationMessageBase GetMessage(string conversationId, string messageId)
		{
			var row = SQLiteWrapper.Instance.Connection.Find<ConversationLastMessageSql_v1>(conversationId);
			if (row == null || row.Id != messageId) {
				return null;
			}
			return ConversationMessageBase.FromOta(ConversationLastMessageSql_v1.ToOta(row));
		}

		/// <summary>
		/// Messages that are not cacheable (errors, notifications) are not kept, so they are
		/// processed again next time.
		/// </summary>
		public void SetMessage(Conversation conversation, ConversationMessageBase message)
		{
			if (!message.IsCacheable) {
				return;
			}
			try {
				var ota = message.GetCacheObject();
				ota.ConversationId = conversation.Id;
				SQLiteWrapper.Instance.Connection.InsertOrReplace(ConversationLastMessageSql_v1.FromOta(ota));
			} catch (Exception ex) {
				Logger.Default.Error(LogCategory.MsgCache, "SQL insert error: {0}", ex);
			}
		}
	}
}
