/*
 * Defines a user entity that serializes with Newtonsoft.Json and shows its user name as its
 * display name.
 */
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// User object.
	/// Implements IClUser
	/// </summary>
	public class ClUser : ClEntity, IClUser, IHasId
	{
		public ClUser () : base()
		{

		}

		#region - IClUser Implementation

		/// <summary>
		/// Newtonsoft.Json reads and writes UserName under the JSON key "email", not under the
		/// property name.
		/// </summary>
		[JsonProperty(PropertyName = "email")]
		public string UserName { get; set; }

		[JsonProperty(PropertyName = "sessionToken")]
		public string PersistentSessionToken { get; set; }

		public override string GetDisplayName()
		{
			return UserName;
		}

		#endregion
	}
}
