/*
 * Holds static state for the DDM order screen and opens that screen. Each Show overload first
 * resets all five properties, so values from an earlier opening never carry over. Only the first
 * overload also passes Symbol and Offer as invoke parameters. CommisionTypeDescription wraps a
 * shared checked flag. It raises CheckedChanged for changes made from outside, while its own
 * UnChecked and SetChecked change the flag without raising it.
 */
using EvroMex;
using EvroMex.MessagesSend;
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.CommonUi;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using ElteVex.Enums;
using ElteVex.Provider;

namespace Welralin.FenveTec.Controllers
{
    static public class MakeDdmOrder
    {
        internal static Symbol Symbol { get; private set; } = null;
        internal static OrderSide OrderSide { get; private set; }
        internal static Order Order { get; private set; } = null;
        internal static bool ModifyOrder { get; private set; } = false;

        internal static int Offer { get; private set; } = 0;
        public static void Show(Side side, Symbol symbol, int offer)
        {
            Offer = offer;
            Symbol = symbol;
            // Resets the side to Invalid, unlike the overload that takes an explicit OrderSide.
            OrderSide = (OrderSide)OrderSide.SideValue.Invalid;
            Order = null;
            ModifyOrder = false;

            // The screen receives symbol and offer both here and through the static properties.
            Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeDdmOrder", true, side, new InvokeParam("Symbol", symbol), new InvokeParam("Offer", offer));
        }

        public static void Show(Side side, Symbol symbol, OrderSide orderSide, int offer)
        {
            Offer = offer;
            Symbol = symbol;
            OrderSide = orderSide;
            Order = null;
            ModifyOrder = false;

            Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeDdmOrder", true, side);
        }

        public static void Show(Side side)
        {
            // The generic entry point clears the symbol and sets the offer to 0.
            Symbol = null;
            OrderSide = (OrderSide)OrderSide.SideValue.Invalid;
            Order = null;
            Offer = 0;
            ModifyOrder = false;

            Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeDdmOrder", true, side);
        }
    }
    class CommisionTypeDescription
    {
        public delegate void CheckedDelegate(CommisionTypeDescription item, bool isChecked);
        public event CheckedDelegate CheckedChanged;
        public DdmOrderType OrderType { get; set; }
        public readonly Sitana.Framework.Cs.SharedValue<bool> Checked = new Sitana.Framework.Cs.SharedValue<bool>();

        public CommisionTypeDescription(CheckedDelegate checkedDelegate, bool Checked)
        {
            // Assigning the event replaces any handler rather than adding one. The initial value
            // is set before the ValueChanged subscription, so construction raises nothing.
            CheckedChanged = checkedDelegate;
            this.Checked.Value = Checked;
            this.Checked.ValueChanged += Checked_ValueChanged;
        }

        /// <summary>
        /// True only while this class sets Checked itself, so Checked_ValueChanged skips
        /// CheckedChanged for those changes.
        /// </summary>
        bool _block;

        public void UnChecked()
        {
            _block = true;
            this.Checked.Value = false;
            _block = false;
        }
        public void SetChecked()
        {
            _block = true;
            this.Checked.Value = true;
            _block = false;
        }

        private void Checked_ValueChanged(bool newValue)
        {
            if (!_block && CheckedChanged != null)
            {
                CheckedChanged(this, newValue);
            }
            _block = false;
        }
        public string Name { get; set; }

    };
}
