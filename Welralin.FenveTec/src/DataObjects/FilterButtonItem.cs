/*
 * Filter row with a label and a value button. ValueDesc starts as the default description and
 * stays bindable for later changes, and a click is passed on to the delegate supplied by the
 * owner.
 */
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.DataObjects
{
    public class FilterButtonItem : FilterItemBase
    {
        public string DefaultValueDesc { get; }
        public string LabelDesc { get; }
        public SharedString ValueDesc { get; }
        public OnButtonClickDelegate OnValueButtonClick { get; }

        public FilterButtonItem(string labelDesc, string defaultValue, OnButtonClickDelegate onValueButtonClick)
        {
            DefaultValueDesc = defaultValue;
            LabelDesc = labelDesc;
            // Kept separate from DefaultValueDesc, so the shown value can change while the default
            // stays readable.
            ValueDesc = new SharedString(defaultValue);
            OnValueButtonClick = onValueButtonClick;
        }

        public void ValueButtonClick(UiView sender)
        {
            // A null delegate makes the click do nothing.
            OnValueButtonClick?.Invoke(sender);            
        }
    }
}
