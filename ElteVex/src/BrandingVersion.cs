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
        ProstaTradingNet,
        ProstaApp,
        Bos,
        Client,
        GALRATOR,
        // Upper-case names callers use (the names differ only in case, so lower-cased they agree).
        EVRAREX = Evrarex,
        MULTI = Multi,
        BELVANEX = Belvanex,
	}
}
