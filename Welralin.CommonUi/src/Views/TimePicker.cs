/*
 * Shows a time picker by creating a TimePickerFragment with the given time and callback and
 * showing it through the main activity's fragment manager under that fragment's tag.
 */
#region Using directives
using System;
#endregion

namespace Welralin.CommonUi.Views
{
    public class TimePicker
    {
        public void Show(DateTime selected, Action<DateTime> onDateSelected)
        {
            _frag = TimePickerFragment.NewInstance(selected, onDateSelected);
            var transaction = Sitana.Framework.Platform.MainActivity().FragmentManager;
            _frag.Show(transaction, TimePickerFragment.TAG);
        }

        private TimePickerFragment _frag;
    }
}
