/*
 * Builds in-app locations on AppLocationBase: a conversation location pathed by that
 * conversation's id, and a main UI location with an empty path.
 */
using System;
using System.Web;

namespace IxveZa
{
	public class ConversationLocation : AppLocationBase
	{
		internal ConversationLocation (UriBuilder builder)
			: base (builder)
		{
		}

        public ConversationLocation (Conversation conv)
        {
            // A conversation with Id 42 gets the path "/conv/42".
            SetPath ("/conv/" + conv.Id);
        }
	}

    public class MainUILocation : AppLocationBase
    {
        internal MainUILocation (UriBuilder builder)
            : base (builder)
        {
        }

        public MainUILocation()
        {
            SetPath ("");
        }

        public static readonly MainUILocation Instance = new MainUILocation ();
    }
}
