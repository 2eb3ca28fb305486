/*
 * Exposes fixed text keys as static string properties. Each property passes its own name, fixed by
 * nameof at compile time, to the Localized extension on string and returns that call's result.
 */
namespace Welralin.FenveTec
{
	/// <summary>
	/// Texts looked up by name: each member gives the dictionary text ":Name".
	/// </summary>
	public static class Localized
	{
		/// <summary>
		/// Each property is expression-bodied, so every read calls Localized again and this class
		/// caches nothing. Because nameof ties the key to the property's name, renaming a property
		/// changes the text it looks up.
		/// </summary>
		public static string MacroCalendarControllerTitle => nameof(MacroCalendarControllerTitle).Localized();
		public static string MacroCalendarControllerSubTitle => nameof(MacroCalendarControllerSubTitle).Localized();
		public static string PapControllerTitle => nameof(PapControllerTitle).Localized();
		public static string PapContentFilterToolbarSection => nameof(PapContentFilterToolbarSection).Localized();
		public static string PapContentFilterToolbarFilter => nameof(PapContentFilterToolbarFilter).Localized();
		public static string PapContentFilterToolbarClearFilter => nameof(PapContentFilterToolbarClearFilter).Localized();
		public static string PapContentFilterToolbarNavigation => nameof(PapContentFilterToolbarNavigation).Localized();
		public static string PapContentFilterToolbarBegingList => nameof(PapContentFilterToolbarBegingList).Localized();
		public static string PapNoItems => nameof(PapNoItems).Localized();
		public static string PapNoFilteredItems => nameof(PapNoFilteredItems).Localized();
		public static string StockCalendarControllerTitle => nameof(StockCalendarControllerTitle).Localized();
		public static string StockCalendarControllerSubTitle => nameof(StockCalendarControllerSubTitle).Localized();
		public static string VideoCommentsControllerTitle => nameof(VideoCommentsControllerTitle).Localized();
		public static string VideoCommentsControllerSubTitle => nameof(VideoCommentsControllerSubTitle).Localized();
	}
}
