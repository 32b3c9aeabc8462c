/*
 * Models an in-app location as a URI held in a UriBuilder, by default with scheme "quavotix" and
 * host "app", while subclasses set the path. Equality and hashing look only at the path. Parse
 * makes a ConversationLocation for "/conv/" paths and otherwise returns the shared MainUILocation.
 */
using System;

namespace IxveZa
{
    public class AppLocationBase : IAppLocation, IEquatable<AppLocationBase>
    {
        UriBuilder builder = new UriBuilder ();

        /// <summary>
        /// Keeps the given builder's scheme and host instead of the defaults.
        /// </summary>
        internal AppLocationBase (UriBuilder builder)
        {
            this.builder = builder;
        }

        public AppLocationBase ()
        {
            builder.Scheme = "quavotix";
            builder.Host = "app";
        }

        protected void SetPath (string path)
        {
            builder.Path = path;
        }

        public Uri Url {
            get { return builder.Uri; }
        }

        public string Path {
            get { return builder.Path; }
        }

        public override int GetHashCode ()
        {
            // Hashes only the path, so it agrees with Equals.
            return Path.GetHashCode ();
        }

        public static bool operator == (AppLocationBase x, AppLocationBase y)
        {
            // Two nulls compare equal, and a single null compares unequal.
            if (ReferenceEquals (x, null) && ReferenceEquals (y, null)) return true;
            if (ReferenceEquals (x, null) || ReferenceEquals (y, null)) return false;
            return x.Equals (y);
        }

        public static bool operator != (AppLocationBase x, AppLocationBase y)
        {
            return !(x == y);
        }

        public override bool Equals (object obj)
        {
            // An object of another type becomes null here, so it compares unequal.
            return Equals (obj as AppLocationBase);
        }

        public bool Equals (AppLocationBase other)
        {
            return !ReferenceEquals (other, null) && Path == other.Path;
        }

        public static AppLocationBase Parse (string uri)
        {
            if (uri != null) {
                var uri2 = new UriBuilder (uri);
                if (uri2.Path.StartsWith ("/conv/")) {
                    return new ConversationLocation (uri2);
                }
            }
            // Null input or any other path falls back to the main location.
            return MainUILocation.Instance;
        }
    }
}
