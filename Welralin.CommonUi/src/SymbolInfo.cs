/*
 * Wraps a Symbol with upper-case copies of its names, so searches can compare them against
 * upper-cased text.
 */
using ElteVex.Provider;
using System;


namespace Welralin.CommonUi
{
  public class SymbolInfo
  {
    public Symbol Symbol { get; private set; }
    public string LongName { get; private set; }
    public string ShortName { get; private set; }

    public SymbolInfo(Symbol symbol)
    {
      Symbol = symbol;

      LongName = symbol.LongName.ToUpperInvariant();
      ShortName = symbol.ShortName.ToUpperInvariant();
    }
  }
}
