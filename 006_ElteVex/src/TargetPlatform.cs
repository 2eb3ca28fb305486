namespace ElteVex
{
	/// <summary>
	/// Phone and tablet targets of one system are separate values.
	/// </summary>
	public enum TargetPlatform
	{
		iOS,
		Android,
		WindowsPhone,
		iOsTablet,
		AndroidTablet,
		WindowsTablet,
	}
}
