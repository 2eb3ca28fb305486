/*
 * How the main menu starts: plainly, or with authorization.
 */
namespace Welralin.CommonUi
{
	public enum MainMenuInitState
    {
		None,
		Authorization
	}
}
