/*
 * Offers default group names to suggest, recomputed on each read as the ones no existing directory
 * group already uses.
 */
using System.Collections.Generic;
using IxveZa;
using System.Linq;

namespace Quavotix.ViewModels
{
    public class GroupSuggestionViewModel
    {

        List<string> mSuggestedGroups;

        IDirectoryService mDirectoryService;

        public GroupSuggestionViewModel(IDirectoryService directoryService)
        {
            mDirectoryService = directoryService;

                mSuggestedGroups = new List<string>();
                // The first suggestion includes the company name, read once at construction.
                mSuggestedGroups.Add("All " + directoryService.GetCompany().Name);
                mSuggestedGroups.Add("Engineering");
                mSuggestedGroups.Add("Marketing");
                mSuggestedGroups.Add("Interns");
                mSuggestedGroups.Add("Lunch");
                mSuggestedGroups.Add("Design Team");
                mSuggestedGroups.Add("Cool Kids");

        }

        public List<string> Entries
        {
            get
            {
                // Keeps the first group for each non-empty name, so duplicate names don't throw.
                // Matching is exact and case-sensitive, so a group named "marketing" does not hide
                // "Marketing".
                var existingGroupDict = new Dictionary<string, ClGroup>();

                var groups = mDirectoryService.GetAllGroups().Where(g => !string.IsNullOrEmpty(g.Name)).ToList();

                foreach (var group in groups)
                {
                    if (!existingGroupDict.ContainsKey(group.Name))
                    {
                        existingGroupDict.Add(group.Name, group);
                    }
                }

                return mSuggestedGroups.Where(s => !existingGroupDict.ContainsKey(s)).ToList();

            }
        }

    }
}
