using System;
using Newtonsoft.Json;

namespace IxveZa
{
	/// <summary>
	/// A backend row: its id (0 until the backend has stored it) and creation date.
	/// </summary>
	public abstract class ClEntity : IHasId
	{
		[JsonProperty (PropertyName = "id")]
		public int Id { get; set; }

		[JsonProperty (PropertyName = "date_created")]
		public DateTime DateCreated { get; set; }

		public bool IsNew ()
		{
			return Id == 0;
		}

		public void CopyTo (ClEntity other)
		{
			other.Id = Id;
			other.DateCreated = DateCreated;
		}

		public abstract string GetDisplayName ();
	}
}
