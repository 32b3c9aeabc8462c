using System.Collections.Generic;
using System.Threading.Tasks;

namespace Quavotix.ViewModels
{
	/// <summary>
	/// A list model that can be searched; a newer search cancels an older one still running.
	/// </summary>
	public interface ISearchableModel
	{
		Task<List<DirectoryEntry>> StartSearch(string searchTerm, bool includeSuggestion = false);
	}
}
