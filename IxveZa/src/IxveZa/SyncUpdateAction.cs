/*
 * One change inside a sync message, with short JSON keys and an untyped entity id.
 */
using Newtonsoft.Json;

namespace IxveZa
{
	public class SyncUpdateAction
	{
		public SyncUpdateAction ()
		{
		}

		[JsonProperty("a")]
		public SyncUpdateActionType ActionType { get; set; }

		[JsonProperty("t")]
		public SyncUpdateEntityType EntityType { get; set; }

		[JsonProperty("id")]
		public object EntityId { get; set; }
	}
}
