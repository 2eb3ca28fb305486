using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec
{
	public static class LocalizedExtension
	{
		/// <summary>
		/// The dictionary text of ":" + name.
		/// </summary>
		public static string Localized(this string name)
		{
			return AppDictionary.Instance[":" + name];
		}
	}
}
