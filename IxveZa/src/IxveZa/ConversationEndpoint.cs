using System;

namespace IxveZa
{
	/// <summary>
	/// Chat topics. Messages are published to the conversation and the server hands them on to
	/// each participant's own client topic; read receipts share one topic per conversation.
	/// Conversation ids are word characters only, as the wildcard patterns expect.
	/// </summary>
	public class ConversationEndpoint : InstantMessagingEndpoint
	{
		private const string SubRoot = "/conv/";

		private ConversationEndpoint()
		{
		}

		public static ConversationEndpoint CreateForSubscribe(int myId)
		{
			// E.g. '/clem/client/3938579/conv/#'; the conference topics live under '/conf/g/', so
			// this pattern never takes theirs.
			var endpoint = new ConversationEndpoint
			{
				Topic = string.Format("/clem/client/{0}{1}#", myId, SubRoot)
			};

			endpoint.InitRegex();
			return endpoint;
		}

		public static ConversationEndpoint CreateForPublish(string conversationId)
		{
			// E.g. '/clem/conv/5f2a9c'
			return new ConversationEndpoint
			{
				ConversationId = conversationId,
				Topic = string.Format("/clem{0}{1}", SubRoot, conversationId)
			};
		}

		public static ConversationEndpoint CreateForReadReceipt(string conversationId)
		{
			// E.g. '/clem/rr/conv/5f2a9c'
			return new ConversationEndpoint
			{
				ConversationId = conversationId,
				Topic = string.Format("/clem/rr{0}{1}", SubRoot, conversationId)
			};
		}

		public string ConversationId
		{
			get; private set;
		}

		/// <summary>
		/// The last topic level, which is the conversation id: '/clem/client/1/conv/5f2a9c' gives '5f2a9c'.
		/// </summary>
		public static string GetTopicTail(string topic)
		{
			return topic.Substring(topic.LastIndexOf('/') + 1);
		}
	}
}
