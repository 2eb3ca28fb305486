/*
 * Shows a date picker limited to the range from–to. DatePickerFragment.NewInstance stores the
 * arguments, and the fragment is shown through the main activity's fragment manager under its tag.
 */
#region Using directives

using System;

#endregion

namespace Welralin.CommonUi.Views
{
    public class UiDatePicker
    {
        public void Show(DateTime selected, DateTime from, DateTime to, Action<DateTime> onDateSelected)
        {
            _frag = DatePickerFragment.NewInstance(selected, from, to, onDateSelected);
            var transaction = Sitana.Framework.Platform.MainActivity().FragmentManager;
            _frag.Show(transaction, DatePickerFragment.TAG);
        }

        private DatePickerFragment _frag;
    }
}
