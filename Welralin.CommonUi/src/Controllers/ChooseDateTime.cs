/*
 * Static shortcuts that forward date and time picker requests to the single
 * ChooseDateTimePopupController instance, so callers need no reference to it. Every call goes
 * through Current, which is set only by that controller's constructor, so calling any method
 * before the controller exists dereferences null. Date overloads end in the controller's date
 * picker and time overloads in its time picker.
 */
using System;

using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Views;



namespace Welralin.CommonUi.Controllers
{
    public static class ChooseDateTime
    {
        /// <summary>
        /// Passes currentYear as true, so the controller sets ShowYear to false and hides the year;
        /// no date range is applied.
        /// </summary>
        public static void ShowPopup(UiView sender, DateTime selected, ChooseDateTimePopupController.OnDateChosenDelegate onDateDelegate, VerticalAlignment alignment = VerticalAlignment.Top)
        {
            ChooseDateTimePopupController.Current.ShowPopup(
                    sender
                    , selected
                    , true
                    , onDateDelegate
                    , alignment
                );
        }

        public static void ShowPopup(UiView sender, DateTime selected, bool currentYear, ChooseDateTimePopupController.OnDateChosenDelegate onDateDelegate, VerticalAlignment alignment = VerticalAlignment.Top)
        {
            ChooseDateTimePopupController.Current.ShowPopup(
                    sender
                    , selected
                    , currentYear
                    , onDateDelegate
                    , alignment
                );
        }

        public static void ShowPopup(UiView sender, TimeSpan selected, ChooseDateTimePopupController.OnTimeChosenDelegate onTimeChosen, VerticalAlignment alignment = VerticalAlignment.Top)
        {
            ChooseDateTimePopupController.Current.ShowPopup(sender, selected, onTimeChosen, alignment);
        }

        /// <summary>
        /// from and to are times of day that the controller anchors to today; with
        /// disableIfNotInRange set, DateIsValid turns false while the selection lies outside them.
        /// </summary>
        public static void ShowPopup(UiView sender, TimeSpan selected, TimeSpan from, TimeSpan to, ChooseDateTimePopupController.OnTimeChosenDelegate onTimeChosen, VerticalAlignment alignment = VerticalAlignment.Top, bool disableIfNotInRange = false)
        {
            ChooseDateTimePopupController.Current.ShowPopup(sender, selected, from, to, onTimeChosen, alignment, disableIfNotInRange);
        }
        /// <summary>
        /// Unlike the shorter date overloads, this one hands from and to to the date picker as its
        /// minimum and maximum.
        /// </summary>
        public static void ShowPopup(UiView sender, DateTime selected, DateTime from, DateTime to, bool currentYear, ChooseDateTimePopupController.OnDateChosenDelegate onDateDelegate, VerticalAlignment alignment = VerticalAlignment.Top, bool disableIfNotInRange = false)
        {
            ChooseDateTimePopupController.Current.ShowPopup(
                    sender
                    , selected
                    , from
                    , to
                    , currentYear
                    , onDateDelegate
                    , alignment
                    , disableIfNotInRange
                );
        }
    }
}
