/*
 * Shows an Android date picker dialog that is limited to a date range and passes the chosen date
 * to a callback. NewInstance stores the selected date and the range in static fields and puts the
 * callback on the new fragment. OnCreateDialog then builds the dialog from those fields, so
 * NewInstance must run before the fragment is shown. OnDateSet turns the dialog's answer back into
 * a DateTime. A login popup event from NomServiceProvider dismisses the most recently created
 * picker.
 */
#region Using directives

using System;

using System.Collections.Generic;
using Java.Lang.Reflect;

using Android.App;
using Android.OS;
using Android.Support.V4.Content;
using Android.Widget;
using Android.Content;
using Android.Views;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

using Sitana.Framework;
using Sitana.Framework.Cs;

using Welralin.CommonUi.Logic;

#endregion

namespace Welralin.CommonUi.Views
{
    public class DatePickerFragment : DialogFragment, DatePickerDialog.IOnDateSetListener
    {
        /// <summary>
        /// Fragment tag: "X:" followed by the upper-cased class name.
        /// </summary>
        public static readonly string TAG = "X:" + typeof(DatePickerFragment).Name.ToUpper();

        /// <summary>
        /// These are shared by all instances. Each NewInstance call overwrites them and
        /// OnCreateDialog reads them, so a dialog only gets the date and range of the latest
        /// request.
        /// </summary>
        private static DateTime _selected;
        private static DateTime _from;
        private static DateTime _to;
        /// <summary>
        /// Fragment from the latest NewInstance call; ClosePicker dismisses its dialog.
        /// </summary>
        private static DatePickerFragment _frag;



        /// <summary>
        /// Stores the arguments for OnCreateDialog and subscribes ClosePicker to the login popup
        /// event, then returns the fragment for the caller to show.
        /// </summary>
        public static DatePickerFragment NewInstance(DateTime selected, DateTime from, DateTime to, Action<DateTime> onDateSelected)
        {
            _frag = new DatePickerFragment();

            Services.Get<NomServiceProvider>().ShowLoginPopupHandler += ClosePicker;
            Platform.MainActivity(); // only to check nre

            _frag._dateSelectedHandler = onDateSelected;
            _selected = selected;

            _from = from;
            _to = to;

            return _frag;
        }

        /// <summary>
        /// Dismisses the latest picker's dialog when a login popup is shown. It does nothing while
        /// that fragment's Dialog is null.
        /// </summary>
        static void ClosePicker(object sender, EventArgs e)
        {
            var p = _frag.Dialog;
            if (p != null)
            {
                _frag.Dialog.Dismiss();
            }
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Platform.MainActivity(); // only to check nre

            Dictionary<AndroidStylesEnum, int> styles = Singleton<AndroidResourceManager>.Instance.Styles;

            // On API level 21 and newer, the dialog's style is picked from the app theme name.
            // Blue is checked first, then White, and any other name gets the Green style.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 21) //Lollipip
            {
                DatePickerDialog datePicker = null;
                // Android DatePicker months run from 0 to 11, hence Month - 1: for March 15 the
                // dialog receives month 2 and day 15.
                if (Services.Get<AppBehavior>().Theme.Contains("Blue"))
                    datePicker = new DatePickerDialog(Activity, styles[AndroidStylesEnum.ThemeDateTimePickerBlue], this, _selected.Year, _selected.Month - 1, _selected.Day);
                else if(Services.Get<AppBehavior>().Theme.Contains("White"))
                    datePicker = new DatePickerDialog(Activity, styles[AndroidStylesEnum.ThemeDateTimePickerWhite], this, _selected.Year, _selected.Month - 1, _selected.Day);
                else//default on Green
                    datePicker = new DatePickerDialog(Activity, styles[AndroidStylesEnum.ThemeDateTimePickerGreen], this, _selected.Year, _selected.Month - 1, _selected.Day);
                // MinDate and MaxDate are milliseconds since 1970-01-01 UTC. For example, a _from
                // of 1970-01-02 00:00 UTC gives 86,400,000.
                datePicker.DatePicker.MinDate = (long)_from.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                datePicker.DatePicker.MaxDate = (long)_to.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                return datePicker;
            }
            else
            {
                // Older versions use the default dialog style with the same range limits, and
                // recolor the spinner dividers through ColorizeDatePicker instead.
                DatePickerDialog DatePickerDialog = new DatePickerDialog(Activity, this, _selected.Year, _selected.Month - 1, _selected.Day)
                {
                    DatePicker =
                    {
                        MinDate = (long)_from.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds,
                        MaxDate = (long)_to.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds
                    }
                };
                ColorizeDatePicker(DatePickerDialog.DatePicker);

                // Clears the title and removes the title bar, so the dialog shows only the picker.
                DatePickerDialog.SetTitle("");
                DatePickerDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);

                return DatePickerDialog;
            }
        }

        /// <summary>
        /// The dialog calls this when a date is set. It adds 1 to the zero-based month, so
        /// monthOfYear 2 becomes March, and passes that date at midnight to the callback.
        /// </summary>
        public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
        {
            DateTime datetime = new DateTime(year, monthOfYear+1, dayOfMonth);
            _dateSelectedHandler.Invoke(datetime);
        }

        /// <summary>
        /// Colorizes the datePicker by altering theming.
        /// </summary>
        /// <param name="datePicker">Date picker.</param>
        public static void ColorizeDatePicker(DatePicker datePicker)
        {

            // The spinner ids are looked up by name in the system android package to find the day,
            // month and year pickers inside the platform DatePicker; SetDividerColor returns early
            // for any that comes back null.
            Resources resources = Resources.System;
            int dayId = resources.GetIdentifier("day", "id", "android");
            int monthId = resources.GetIdentifier("month", "id", "android");
            int yearId = resources.GetIdentifier("year", "id", "android");

            NumberPicker spinnerDay = (NumberPicker)datePicker.FindViewById(dayId);
            NumberPicker spinnerMonth = (NumberPicker)datePicker.FindViewById(monthId);
            NumberPicker spinnerYear = (NumberPicker)datePicker.FindViewById(yearId);
            // White themes keep the platform dividers; every other theme recolors all three
            // spinners.
            if (!Services.Get<AppBehavior>().Theme.Contains("White"))
            {
                SetDividerColor(spinnerDay);
                SetDividerColor(spinnerMonth);
                SetDividerColor(spinnerYear);
            }

        }


        /// <summary>
        /// Defaults to a no-op, so OnDateSet can invoke it even when no callback was assigned.
        /// </summary>
        private Action<DateTime> _dateSelectedHandler = (_) => { };
        /// <summary>
        /// Uses Java reflection to replace the picker's private mSelectionDivider drawable with a
        /// solid color drawable: the Blue app color for themes containing Blue, otherwise Green.
        /// </summary>
        private static void SetDividerColor(NumberPicker picker)
        {
            if (picker == null) return;

            Activity activity = Platform.MainActivity();
            Color color = Color.Wheat;
            Dictionary<AndroidColorsEnum, int> colors = Singleton<AndroidResourceManager>.Instance.Colors;
            int count = picker.ChildCount;
            // The field write and Invalidate run once per child, so a picker with no children is
            // left unchanged.
            for (int i = 0; i < count; i++)
            {
                Field dividerField = picker.Class.GetDeclaredField("mSelectionDivider");
                dividerField.Accessible = true;
                if (Services.Get<AppBehavior>().Theme.Contains("Blue"))
                { 
                    color = new Color(ContextCompat.GetColor(activity.ApplicationContext, colors[AndroidColorsEnum.Blue]));
                }
                else
                {
                    color = new Color(ContextCompat.GetColor(activity.ApplicationContext, colors[AndroidColorsEnum.Green]));
                }

                ColorDrawable colorDrawable = new ColorDrawable(color);
                dividerField.Set(picker, colorDrawable);

                picker.Invalidate();
            }
        }
    }
}
