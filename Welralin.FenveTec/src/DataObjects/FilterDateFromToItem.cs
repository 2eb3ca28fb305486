/*
 * Filter row for a date range, with separate from and to buttons. Each click is passed to its own
 * delegate, and both description strings start empty until the owner sets them.
 */
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.DataObjects
{
    public class FilterDateFromToItem : FilterItemBase
    {
        /// <summary>
        /// Bindable texts shown on the from and to buttons. Unlike the labels, they can change
        /// after construction.
        /// </summary>
        public SharedString DateFromDesc { get; } = new SharedString();
        public SharedString DateToDesc { get; } = new SharedString();
        public string DateFromLabelDesc { get; }
        public string DateToLabelDesc { get; }
        public OnButtonClickDelegate OnChooseButtonFromClick { get; }
        public OnButtonClickDelegate OnChooseButtonToClick { get; }

        public FilterDateFromToItem(string dateFromLabelDesc, string dateToLabelDesc, OnButtonClickDelegate onChooseButtonFromClick, OnButtonClickDelegate onChooseButtonToClick)
        {
            DateFromLabelDesc = dateFromLabelDesc;
            DateToLabelDesc = dateToLabelDesc;
            OnChooseButtonFromClick = onChooseButtonFromClick;
            OnChooseButtonToClick = onChooseButtonToClick;
        }

        public void ChooseButtonFromClick(UiView sender)
        {
            // A null delegate makes this click do nothing; the same holds for the to button.
            OnChooseButtonFromClick?.Invoke(sender);            
        }

        public void ChooseButtonToClick(UiView sender)
        {
            OnChooseButtonToClick?.Invoke(sender);
        }
    }
}
