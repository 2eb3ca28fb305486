/*
 * Callback types for a chosen symbol or pointer, and the editable definition of one alert side:
 * its order side, comparison, threshold and active state.
 */
using ElteVex;
using ElteVex.Pointers;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using AlertsModule.DataObjects;
using ElteVex.Enums;

namespace Welralin.CommonUi
{
    public delegate void OnSymbolDelegate(Symbol symbol);

    public interface IAlertOperationDefinition
    {
        OrderSide OrderSide { get; }
        string Label { get; }

        BuySellItemType Kind { get; set; }
        CompareOperator CompareOperator { get; set; }
        bool Active { get; set; }
        /// <summary>
        /// Nullable, so the threshold can be left unset.
        /// </summary>
        double? Value { get; set; }
    }

    public delegate void OnChoosePointerItemDelegate(PointerDescription pointer);
}
