using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxveZa;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// Searches the directory's people and groups. Nobody populates this model, so every search
	/// loads the current entries itself.
	/// </summary>
	public class SearchViewModel : DirectoryViewModel, ISearchableModel
	{
		public SearchViewModel(IDirectoryService directoryService, bool includeEmployees, bool includeGroups)
			: base(directoryService, null, includeEmployees, includeGroups, false, false)
		{
		}

		/// <summary>
		/// Suggestions are made up only by the contact picker, so includeSuggestion changes
		/// nothing here.
		/// </summary>
		public Task<List<DirectoryEntry>> StartSearch(string searchTerm, bool includeSuggestion = false)
		{
			return Task.Run(() =>
			{
				if (string.IsNullOrWhiteSpace(searchTerm))
				{
					return new List<DirectoryEntry>();
				}

				Entries = LoadEntries().ToList();
				return Entries.OfType<PickerDirectoryEntry>()
					.Where(e => e.IsMatch(searchTerm))
					.OrderBy(e => e, DirectoryEntryComparer.Instance)
					.Cast<DirectoryEntry>().ToList();
			});
		}
	}
}
