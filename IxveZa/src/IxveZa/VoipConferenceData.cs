/*
 * Indexes a backend conference list by group id. The constructor stores the backend result and
 * calls Build, which replaces the dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
    public class VoipConferenceData
    {
        public VoipConferenceData (BackendVoipConferenceListResult backendData)
        {
            BackendData = backendData;
            Build ();
        }

        public BackendVoipConferenceListResult BackendData { get; set; }

        public Dictionary<int, VoipConference> Conferences { get; set; }

        public void Build ()
        {
            // ToDictionary throws if two conferences share a GroupId.
            Conferences = BackendData.Conferences.ToDictionary (c => c.GroupId, IntEqualityComparer.Instance);
        }
    }
}
