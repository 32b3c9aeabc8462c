/*
 * JSON form of a sync notification, parsed from an instant message payload, that names the author,
 * the scope and the update actions. Scopes query it by entity type or by a single entity.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	public class SyncMessage
	{
		public SyncMessage ()
		{
		}

		[JsonProperty("aid")]
		public int AuthorId { get; set; }

		[JsonProperty("scope")]
		public string ScopeName { get; set; }  

		[JsonProperty("actions")]
		public List<SyncUpdateAction> UpdateActions { get; set; }

		public bool ContainsType(SyncUpdateEntityType type)
		{
			// A message without actions matches nothing.
			return UpdateActions != null &&
				UpdateActions.Any (a => a.EntityType == type);
		}

		public bool ContainsObject(SyncUpdateEntityType type, object id)
		{
			return UpdateActions != null &&
				UpdateActions.Any (a => a.EntityType == type && string.Equals (System.Convert.ToString (a.EntityId), System.Convert.ToString (id)));
		}

		public static SyncMessage FromMessage (IInstantMessage message)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<SyncMessage> (message.Payload, Serializer.SerializerSettings);
		}
	}

}
