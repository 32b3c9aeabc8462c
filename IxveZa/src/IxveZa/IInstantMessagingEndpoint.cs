/*
 * Converts message payloads to and from UTF-8 bytes, and matches message topics against an
 * endpoint's own topic. A topic is matched either by plain string equality or, once InitRegex has
 * run on a topic containing '+' or '#', by an anchored regular expression. Endpoints compare equal
 * and hash by Topic alone. The event-args class carries the endpoint, topic and message together
 * to subscribers.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;

namespace IxveZa {
    public static class IMessageExtensions
    {
        /// <summary>
        /// Encodes Payload as UTF-8; a null Payload makes GetBytes throw ArgumentNullException.
        /// </summary>
        public static byte[] ToBytes(this IInstantMessage m)
        {
            return Encoding.UTF8.GetBytes(m.Payload);
        }

        public static void LoadBytes(this IInstantMessage m, byte[] bytes)
        {
            m.Payload = Encoding.UTF8.GetString(bytes);
        }
    }

	public class InstantMessage : IInstantMessage {
        public InstantMessage() { }
        public string Payload { get; set; }
    }

	public abstract class InstantMessagingEndpoint : IInstantMessagingEndpoint {
        Regex regex;

        protected InstantMessagingEndpoint() {}

        /// <summary>
        /// Subclasses must set Topic before calling this, since a null Topic throws here; until it
        /// is called, MatchesTopic compares topics literally.
        /// </summary>
        protected void InitRegex() {
            regex = null;
            if (Topic.IndexOfAny(new char[] { '+', '#' }) >= 0)
            {
                // Each '+' level matches one word segment and '#' matches one or more segments
                // including '/'; other levels match literally. E.g. "a/+/c" becomes "^a\/\w+\/c$".
                // The pattern is anchored, so it matches whole topics only.
                var pattern = string.Join("\\/", Topic.Split('/')
                    .Select(l => l == "+" ? "\\w+" : (l == "#" ? "[\\w/]+" : Regex.Escape(l))));
                regex = new Regex("^" + pattern + "$");
            }
        }

        public string Topic { get; protected set; }

        /// <summary>
        /// With no regex, matching is exact and case-sensitive. Otherwise "a/+/c" matches "a/b/c"
        /// but not "a/b/d/c", because \w+ cannot cross '/'.
        /// </summary>
        public bool MatchesTopic(string topic) {
            if (regex == null)
                return Topic == topic;
            else 
                return regex.IsMatch(topic);
        }

        /// <summary>
        /// Any InstantMessagingEndpoint subclass with the same Topic is equal, whatever its
        /// concrete type.
        /// </summary>
        public override bool Equals(object other) {
            if (other == null)
                return false;

            var o = other as InstantMessagingEndpoint;
            if (o == null)
                return false;

            return Topic == o.Topic;
        }

		public bool Equals (InstantMessagingEndpoint other) {
			if (other == null)
				return false;

			return Topic == other.Topic;
		}

        /// <summary>
        /// Throws NullReferenceException while Topic is still null.
        /// </summary>
        public override int GetHashCode() {
            return Topic.GetHashCode();
        }
    }


    public class InstantMessagingEventArgs : EventArgs {
        public InstantMessagingEventArgs() { }
        public IInstantMessagingEndpoint Endpoint { get; set; }
        public string Topic { get; set; }
        public IInstantMessage Message { get; set; }
    }    
}
