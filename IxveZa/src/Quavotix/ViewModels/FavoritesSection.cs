namespace Quavotix.ViewModels
{
	public class FavoritesSection : DirectorySection
	{
		public FavoritesSection(string title, string iconGlyph)
			: base(title, DirectorySortKey.kDirectorySortKeyNone, null, iconGlyph)
		{
		}
	}
}
