namespace ElteVex.Provider
{
    /// <summary>
    /// Holder of the provider codes (a class, so that AvailableProviders.ProviderCode resolves
    /// through "using ElteVex.Provider"). Callers name the same provider in several ways; those
    /// names are aliases of one value, so a symbol, a SymbolId hash and a ProvidersManager lookup
    /// agree whatever name is used. The RSQL value is 0, so default(ProviderCode) is RSQL.
    /// </summary>
    public static class AvailableProviders
    {
        public enum ProviderCode
        {
            // RSQL (GPW quotes).
            Rsql = 0,
            RSQL = Rsql,
            RsqlProvider = Rsql,
            RSQLProvider = Rsql,
            GpwRSQL = Rsql,
            Unknown = Rsql,
            stream = Rsql,
            GPW = Rsql,
            SelectOne = Rsql,
            Nom = Rsql,
            NOM_DISTRIBUTED = Rsql,
            Welralin = Rsql,
            BinCust = Rsql,
            TradeByEmail = Rsql,
            BossaFeed = Rsql,

            // WAS (foreign markets).
            Was = 1,
            World = Was,
            CboeFeed = Was,
            Stock = Was,
            QMoorS3 = Was,

            // Codes no provider here registers.
            Sdm = 2,
            DefaultProvider = 3,
        }
    }
}
