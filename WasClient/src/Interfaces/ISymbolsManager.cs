/*
 * Finds a symbol's properties by code, returning null when it is not found.
 */
using ElteVex.Provider;

namespace WasClient.Interfaces
{
    internal interface ISymbolsManager
    {
        SymbolProperties? FindSymbolProperties(string code);
    }
}
