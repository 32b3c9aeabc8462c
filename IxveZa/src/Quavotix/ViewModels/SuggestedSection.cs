using System;
using System.Collections.Generic;
using System.Linq;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// The people and groups the user talks to most, by the messages in their conversations.
	/// </summary>
	public class SuggestedSection : DirectorySection
	{
		const int MaxSuggestions = 5;

		public SuggestedSection(IEnumerable<DirectoryEntry> entries, bool includeEmployees, bool includeGroups, string title)
			: base(title, DirectorySortKey.kDirectorySortKeyNone, null, "")
		{
			var employeeCounts = new Dictionary<int, int>();
			var groupCounts = new Dictionary<int, int>();
			try
			{
				// A null list counts as no conversations, and any exception leaves the counts as
				// they stood.
				foreach (var conv in AppServices.InboxService.GetConversations() ?? new List<Conversation>())
				{
					if (conv is PrivateConversation)
					{
						// Several conversations with the same peer add up.
						IncreaseCount(employeeCounts, ((PrivateConversation)conv).PeerId, conv.MessageCount);
					}
					else if (conv is GroupConversation)
					{
						IncreaseCount(groupCounts, ((GroupConversation)conv).GroupId, conv.MessageCount);
					}
				}
			}
			catch (Exception)
			{
				// without inbox data there is nothing to suggest
			}

			Entries.AddRange(entries
				.Select(e => new { e, count = CountFor(e, includeEmployees ? employeeCounts : null, includeGroups ? groupCounts : null) })
				.Where(a => a.count > 0)
				.OrderByDescending(a => a.count)
				.Take(MaxSuggestions)
				.Select(a => a.e));
		}

		static void IncreaseCount(Dictionary<int, int> counts, int key, int amount)
		{
			int count;
			counts.TryGetValue(key, out count);
			// A key that is missing starts at 0.
			counts[key] = count + amount;
		}

		static int CountFor(DirectoryEntry entry, Dictionary<int, int> employeeCounts, Dictionary<int, int> groupCounts)
		{
			int count = 0;
			if (employeeCounts != null && entry.EntryType == DirectoryEntryType.Employee)
			{
				employeeCounts.TryGetValue(((EmployeeDirectoryEntry)entry).Employee.Id, out count);
			}
			else if (groupCounts != null && entry.EntryType == DirectoryEntryType.Group)
			{
				groupCounts.TryGetValue(((GroupDirectoryEntry)entry).Group.Id, out count);
			}
			return count;
		}
	}
}
