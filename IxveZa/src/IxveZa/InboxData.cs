/*
 * Turns a backend inbox result into three lookups: conferences by unique id, conversations kept
 * unique by Id, and call log entries grouped by peer id. The constructor stores the backend result
 * and then calls Build, which rebuilds every lookup from BackendData. Calling Build again
 * therefore drops anything added later through AddConversation or UpdateConference.
 * AddConversation locks on the instance, but UpdateConference does not.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IxveZa
{
    public class InboxData
    {
        public InboxData (BackendInboxResult backendData)
        {
            BackendData = backendData;
            Build ();
        }

        public BackendInboxResult BackendData { get; set; }

        public Dictionary<string, VoipConference> Conferences { get; set; }

        public UniqueCollection<string, Conversation> Conversations { get; set; }

        public MutableLookup<int, VoipCallLogEntry, UniqueCollection<string, VoipCallLogEntry>> Entries { get; set; }

        public void Build ()
        {
            // ToDictionary throws if two backend conferences share a UniqueId.
            Conferences = BackendData.Conferences.ToDictionary (c => c.UniqueId);

            Conversations = new UniqueCollection<string, Conversation> (c => c.Id,
                BackendData.Conversations.Select (cd => Conversation.FromDictionary (cd)).ToList ());

            Entries = new VoipLogEntriesLookup (BackendData.Records.Select (entryData => new VoipCallLogEntry (entryData)));
        }

        private class VoipLogEntriesLookup : MutableLookup<int, VoipCallLogEntry, UniqueCollection<string, VoipCallLogEntry>>
        {
            public VoipLogEntriesLookup (IEnumerable<VoipCallLogEntry> entries)
                : base(() => new UniqueCollection<string, VoipCallLogEntry> (e => e.CallId))
            {
                foreach (var entry in entries) {
                    Add (entry.PeerId, entry);
                }
            }
        }

        public void AddConversation(Conversation conv)
        {
            lock (this) {
                Conversations.Add (conv);
            }
        }

        public bool UpdateConference(VoipConference conference)
        {
            // The result stays true unless the stored and incoming conferences have both ended at
            // the same time. For example, if both ended at T the result is false, but if the
            // stored one has no EndTime the result is true.
            bool changed = true;
            if (Conferences.ContainsKey(conference.UniqueId)) {
                var curConference = Conferences [conference.UniqueId];
                if (curConference.EndTime.HasValue) {
                    // The conference is not running, check whether it has changed
                    if (conference.EndTime.HasValue) {
                        if (conference.EndTime.Equals (curConference.EndTime)) {
                            changed = false;
                        }
                    }
                }
            }

            // The incoming conference replaces the stored one even when nothing changed.
            Conferences [conference.UniqueId] = conference;
            return changed;
        }
    }
}
