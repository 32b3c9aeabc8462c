/*
 * Splits group directory entries into the groups the current user belongs to and all other groups.
 * GenerateSections looks up the user's group ids once. It wraps each of the user's groups in a
 * conversation entry built by the inbox service and passes the rest through unchanged. Each entry
 * must be a GroupDirectoryEntry, as the loop casts every one. The result always holds the
 * my_groups section, even when it is empty.
 */
using System;
using IxveZa;
using System.Collections.Generic;
using System.Linq;

namespace Quavotix.ViewModels
{
	public class GroupSection
	{
        /// <summary>
        /// MyGroups and AllGroups are the dictionary keys of the returned sections; the Name fields
        /// are their titles.
        /// </summary>
        public static string MyGroups = "my_groups";
        public static string MyGroupName = "My Rooms";
        public static string AllGroups = "other_groups";
        public static string AllGroupsName = "Other Rooms";
		public GroupSection(string title)
		{
			Title = title;
			Entries = new List<DirectoryEntry>();
		}

		public string Title {get; private set;}
		public List<DirectoryEntry> Entries{get; private set;}

        public static Dictionary<string, DirectorySection> GenerateSections(IEnumerable<DirectoryEntry> entries, IInboxService inboxService)
        {
            var newSections = new Dictionary<string, DirectorySection>();

            // MY Groups

            newSections.Add(MyGroups, new DirectorySection(MyGroupName, DirectorySortKey.kDirectorySortKeyGroups, null, "Rooms"));
            var self = AppServices.DirectoryService.GetSelf();
            // A set of ids turns each membership test in the loop into a hash lookup.
            var myGroupIds = new HashSet<int>(AppServices.DirectoryService.GetGroups(self.Id).Select(g => g.Id));
            foreach (GroupDirectoryEntry groupEntry in entries)
            {
                if (myGroupIds.Contains(groupEntry.Group.Id))
                {
                    newSections[MyGroups].Entries.Add(new ConversationGroupDirectoryEntry(inboxService.CreateGroupConversation(groupEntry.Group), groupEntry.Group));
                }
                else
                {
                    // OTHER Local Groups
                    if(!newSections.ContainsKey(AllGroups))
                    {
                        newSections.Add(AllGroups, new DirectorySection(AllGroupsName, DirectorySortKey.kDirectorySortKeyGroups, null, "Rooms"));
                    }
                    newSections[AllGroups].Entries.Add(groupEntry);
                }
            }

            if(newSections.ContainsKey(MyGroups))
                newSections[MyGroups].Title = String.Format("{0}", MyGroupName, newSections[MyGroups].Entries.Count);
            if(newSections.ContainsKey(AllGroups))
                newSections[AllGroups].Title = String.Format("{0}", AllGroupsName);

            // Sorts by newest message first by comparing entry2 to entry1, so times 09:00 and
            // 11:00 end up as 11:00, then 09:00. A pair where either entry isn't a conversation
            // entry compares equal, and List.Sort is unstable, so such pairs keep no fixed order.
            newSections[MyGroups].Entries.Sort((entry1, entry2) => 
            {
                if(entry1 is ConversationGroupDirectoryEntry && entry2 is ConversationGroupDirectoryEntry)
                {
                    return DateTime.Compare(((ConversationGroupDirectoryEntry)entry2).RecentMessageTime, ((ConversationGroupDirectoryEntry)entry1).RecentMessageTime);
                }
                return 0;
            });
            return newSections;
        }
	}
}
