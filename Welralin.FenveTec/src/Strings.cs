namespace Welralin.FenveTec
{
	/// <summary>
	/// Texts looked up by name: each member gives the dictionary text ":Name".
	/// </summary>
	public static class Strings
	{
		public static string WalletControllerTitle => nameof(WalletControllerTitle).Localized();
	}
}
