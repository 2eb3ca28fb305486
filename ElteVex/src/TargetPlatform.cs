/*
 * Platforms a client runs on; the names after Mac alias earlier members, so AndroidFinTech equals
 * AndroidTablet.
 */
namespace ElteVex
{
	public enum TargetPlatform
	{
		iOS,
		Android,
		WindowsPhone,
		iOsTablet,
		AndroidTablet,
		WindowsTablet,
		UNKNOWN,
		Mac,
		// Other names callers use.
		IOS = iOS,
		Apple = iOS,
		ANDROID = Android,
		AndroidFinTech = AndroidTablet,
		WINDOWS = WindowsPhone,
		Windows = WindowsPhone,
	}
}
