using System.Collections.Generic;

namespace ElteVex.Provider
{
    /// <summary>
    /// The part of a provider that list views use.
    /// </summary>
    public interface IProvider
    {
        void GetAllSubscribedSymbols(List<Symbol> symbols);
    }
}
