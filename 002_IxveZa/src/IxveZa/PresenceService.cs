using System;
using System.Net.Http;
using System.Net.Http.Headers;

using Segment;
using Newtonsoft.Json;

namespace IxveZa
{
    public class PresenceDescriptor
    {
        public PresenceDescriptor()
        {

        }

        [JsonProperty("eid")]
        public int EmployeeId { 
            get;
            set;
        }

        /// <summary>
        /// Typing and Speaking flags expire: Speaking reads as cleared once UpdateTime is older
        /// than SpeakingTimeout, Typing once older than TypingTimeout. The stored value is
        /// unchanged.
        /// </summary>
        [JsonProperty("s")]
        public PresenceState State { 
            get {
                var st = state;
                if (st != PresenceState.None) {
                    // A default UpdateTime makes this age huge, so both transient flags read as
                    // cleared.
                    var t = DateTime.UtcNow - UpdateTime;
                    if (st.HasFlag(PresenceState.Speaking) && t > SpeakingAge) {
                        st &= ~PresenceState.Speaking;
                    }
                    if (st.HasFlag(PresenceState.Typing) && t > TypingAge) {
                        st &= ~PresenceState.Typing;
                    }
                }
                return st;
            }
            set {
                state = value;
            }
        }
        static readonly TimeSpan TypingAge = PresenceService.TypingTimeout;
        static readonly TimeSpan SpeakingAge = PresenceService.SpeakingTimeout;
        PresenceState state;
        [JsonProperty("t")]
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime UpdateTime { get; set; }

        [JsonProperty("l")]
        [JsonConverter(typeof(AppLocationConverter))]
        public IAppLocation Location { get; set; }

        public override string ToString()
        {
            return string.Format("[PresenceDescriptor: EmployeeId={0}, State={1}]", EmployeeId, State);
        }

        public bool IsChanged(PresenceDescriptor desc) {
            // Compares the raw stored state, so a flag that has only expired does not count as a
            // change. Both Locations must be non-null.
            return desc.state != state || !desc.Location.Path.Equals(Location.Path);
        }
    }

    public class PresenceEndpoint : InstantMessagingEndpoint 
    {
        public PresenceEndpoint(int companyId)
        {
            // The "+" wildcard subscribes to every employee of the company.
            Topic = string.Format("/clem/pres/{0}/+", companyId);
            InitRegex();
        }
        public PresenceEndpoint(int companyId, int employeeId)
        {
            Topic = string.Format("/clem/pres/{0}/{1}", companyId, employeeId);
        }
        public PresenceEndpoint(IAppLocation location)
        {
            // The location path is added straight after "pres", so it has to start with a
            // separator.
            Topic = string.Format("/clem/pres{0}", location.Path);
        }
    }
}
