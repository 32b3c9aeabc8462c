/*
 * Holds a user's name, password and session token as plain properties; its display name is
 * UserName.
 */
namespace IxveZa {
	public class MockUser : ClEntity, IClUser {
		public MockUser ()
		{
		}

		public string UserName {
			get;
			set;
		}

		public string Password {
			get;
			set;
		}

		public string PersistentSessionToken {
			get;
			set;
		}

		public override string GetDisplayName ()
		{
			return UserName;
		}
	}
}
