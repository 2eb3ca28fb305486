/*
 * Turns symbol properties into display text for the trading unit and the asset category. A null
 * input or an unknown value gives an empty string, and labels come from AppDictionary except for
 * "%".
 */
using Welralin.CommonUi.ViewModels.Buy;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using System;

namespace Welralin.CommonUi
{
  public static class UnitHelper
  {
    public static string GetUnit(SymbolProperties properties)
    {
      if (properties == null)
      {
        return string.Empty;
      }
      switch (properties.TradingUnit)
      {
        // Currency units and plain units both show the currency's description.
        case TradingUnit.CurrencyUnit:
        case TradingUnit.Unit:
          return properties.Currency.ValueDesc;
        case TradingUnit.Percentage:
          return "%";
        case TradingUnit.PercentagePoints:
          return AppDictionary.Instance[":PercentagesPoints"];
        case TradingUnit.Points:
          return AppDictionary.Instance[":Points"];
        default:
          return string.Empty;
      }
    }

    public static string GetCategory(SymbolProperties properties)
    {
      if (properties == null)
      {
        return string.Empty;
      }

      // Category is checked separately because it can be missing even when properties are present.
      if (properties.Category is null)
      {
        return string.Empty;
      }

      switch (properties.Category.Value)
      {
        case AssetCategory.CategoryValue.Share: return AppDictionary.Instance[":CategoryShare"];
        case AssetCategory.CategoryValue.Bond: return AppDictionary.Instance[":CategoryBond"];
        case AssetCategory.CategoryValue.StructuredProduct: return AppDictionary.Instance[":CategoryStructuredProduct"];
        case AssetCategory.CategoryValue.ETF: return AppDictionary.Instance[":CategoryETF"];
        case AssetCategory.CategoryValue.Index: return AppDictionary.Instance[":CategoryIndex"];
        case AssetCategory.CategoryValue.FuturesContract: return AppDictionary.Instance[":CategoryFuturesContract"];
        case AssetCategory.CategoryValue.Option: return AppDictionary.Instance[":CategoryOption"];
      }

      return string.Empty;
    }
  }
}
