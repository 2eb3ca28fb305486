namespace ElteVex
{
	/// <summary>
	/// Enum values are ordinal; reordering changes stored or compared numbers.
	/// </summary>
	public enum BrandingVersion
	{
		Tornera,
        Norsavan,
        Belvanex,
        Alvilia,
        Evrarex,
        Multi,
        Lanvolia,
	}
}
