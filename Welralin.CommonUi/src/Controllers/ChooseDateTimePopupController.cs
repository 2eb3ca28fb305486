/*
 * Hosts one shared popup that lets the user pick a date or a time of day and hands the result to a
 * caller's callback. A DateTimeContext holds the selected value, its allowed range and the
 * selector contexts for the view. Each public ShowPopup overload resets or sets that range, stores
 * one callback and clears the other, and flags time mode through ChooseTimeVisible before opening
 * a TimePicker or a UiDatePicker. When the picker returns, the value goes back into the context
 * and OnDateChosen hides the popup and fires the stored callback once. Each frame, Update
 * publishes range validity through DateIsValid.
 */
using System;
using System.Linq;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Asynchronous;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Misc;
using Microsoft.Xna.Framework;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;

namespace Welralin.CommonUi.Controllers
{
    public class ChooseDateTimePopupController : UiController, IBackable
    {
        /// <summary>
        /// Set only by the constructor, which throws if it is already set, so at most one instance
        /// is ever created.
        /// </summary>
        public static ChooseDateTimePopupController Current { get; private set; }

        public delegate void OnDateChosenDelegate(DateTime date);
        public delegate void OnTimeChosenDelegate(TimeSpan time);

        public SharedValue<bool> ChooseDateTimeVisible = new SharedValue<bool>();
        public SharedValue<bool> ShowYear = new SharedValue<bool>();

        private OnDateChosenDelegate _dateChosen;
        private OnTimeChosenDelegate _timeChosen;

        /// <summary>
        /// Holds the selected DateTime for both modes; in time mode only its TimeOfDay is read
        /// back.
        /// </summary>
        private readonly DateTimeContext _dateTimeContext = new DateTimeContext(DateTimeHelper.MonthsShort);

        public SharedValue<bool> ChooseTimeVisible = new SharedValue<bool>();
        public DateTime Date
        {
            get
            {
                return _dateTimeContext.Selected;
            }
            set
            {
                _dateTimeContext.Selected = value;
            }
        }

        public SharedValue<bool> DateIsValid = new SharedValue<bool>(true);

        private bool _disableIfNotInRange;

        /// <summary>
        /// Setting anchors the value to today: 14:30 becomes today at 14:30, and the getter returns
        /// 14:30 again from TimeOfDay.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                return _dateTimeContext.Selected.TimeOfDay;
            }
            set
            {
                _dateTimeContext.Selected = DateTime.Today + value;
            }
        }

        public bool IsValid { get { return _dateTimeContext.IsValid; } }

        public ChooseDateTimePopupController()
        {
            if (Current != null)
            {
                throw new Exception("Może być tylko jeden popup wyboru daty lub czasu.");
            }

            Current = this;
            RegisterElementsInParent = false;

            ChooseDateTimeVisible.ValueChanged += Visible_ValueChanged;
        }

        /// <summary>
        /// Adds the controller to ExtendedKeyboardManager while the popup is visible and removes it
        /// when the popup is hidden, so IBackable.OnBack is registered only during display.
        /// </summary>
        private void Visible_ValueChanged(bool newValue)
        {
            if (newValue)
            {
                ExtendedKeyboardManager.Instance.Add(this);
            }
            else
            {
                ExtendedKeyboardManager.Instance.Remove(this);
            }
        }

        protected override void Update(float time)
        {
            base.Update(time);

            // Validity is enforced only for callers that asked for disableIfNotInRange; otherwise
            // DateIsValid is forced to true every frame, whatever the range.
            if (_disableIfNotInRange)
            {
                DateIsValid.Value = _dateTimeContext.IsValid;
            }
            else
            {
                DateIsValid.Value = true;
            }
        }

        /// <summary>
        /// type must be the exact name of a DateTimeContext.Type member; Enum.Parse here is
        /// case-sensitive and throws ArgumentException for an unknown name.
        /// </summary>
        public ISelectorContext GetDateTimeContext(string type)
        {
            return _dateTimeContext.Get((DateTimeContext.Type) Enum.Parse(typeof (DateTimeContext.Type), type));
        }

        /// <summary>
        /// Hides the popup, then invokes whichever callback is stored and clears it, so a second
        /// call fires nothing. After any public ShowPopup only one callback is non-null, because
        /// each overload nulls the other.
        /// </summary>
        public void OnDateChosen()
        {
            ChooseDateTimeVisible.Value = false;

            if (_dateChosen != null)
            {
                _dateChosen(Date);
                _dateChosen = null;
            }

            if (_timeChosen != null)
            {
                _timeChosen(Time);
                _timeChosen = null;
            }
        }

        public void ShowPopup(UiView sender, DateTime selected, bool currentYear, OnDateChosenDelegate onDateDelegate, VerticalAlignment alignment = VerticalAlignment.Top)
        {
            _disableIfNotInRange = false;
            // Clears a range left by an earlier call, so an unbounded popup does not keep old
            // limits.
            _dateTimeContext.ResetDateRange();
            // currentYear true hides the year selector.
            ShowYear.Value = !currentYear;
            Date = selected;
            _dateChosen = onDateDelegate;
            _timeChosen = null;
            ChooseTimeVisible.Value = false;
            ShowPopup(sender, selected, alignment);
        }

        public void ShowPopup(UiView sender, DateTime selected, DateTime from, DateTime to, bool currentYear, OnDateChosenDelegate onDateDelegate, VerticalAlignment alignment = VerticalAlignment.Top, bool disableIfNotInRange = false)
        {
            _disableIfNotInRange = disableIfNotInRange;
            _dateTimeContext.SetDateRange(from, to);
            ShowYear.Value = !currentYear;
            Date = selected;
            _dateChosen = onDateDelegate;
            _timeChosen = null;
            ChooseTimeVisible.Value = false;
            ShowPopup(sender, selected, alignment);
        }

        public void ShowPopup(UiView sender, TimeSpan selected, OnTimeChosenDelegate onTimeChosen, VerticalAlignment alignment = VerticalAlignment.Top)
        {
            _disableIfNotInRange = false;
            _dateTimeContext.ResetDateRange();
            _timeChosen = onTimeChosen;
            _dateChosen = null;
            ChooseTimeVisible.Value = true;
            // Time mode works on a DateTime of today plus the given offset, so 09:15 becomes today
            // at 09:15.
            ShowPopup(sender, DateTime.Today + selected, alignment);
        }

        public void ShowPopup(UiView sender, TimeSpan selected, TimeSpan from, TimeSpan to, OnTimeChosenDelegate onTimeChosen, VerticalAlignment alignment = VerticalAlignment.Top, bool disableIfNotInRange = false)
        {
            _disableIfNotInRange = disableIfNotInRange;
            // Both bounds are anchored to today, so from 08:00 and to 17:00 become today at 08:00
            // and today at 17:00, and IsValid is checked against those.
            _dateTimeContext.SetDateRange(DateTime.Today + from, DateTime.Today + to);
            _timeChosen = onTimeChosen;
            _dateChosen = null;
            ChooseTimeVisible.Value = true;
            ShowPopup(sender, DateTime.Today + selected, alignment);
        }

        private void ShowPopup(UiView sender, DateTime selected, VerticalAlignment alignment)
        {
            // The mode flag set by the public overload chooses the picker. TimePicker receives
            // only the start value, while UiDatePicker also receives the context's MinDate and
            // MaxDate.
            if (ChooseTimeVisible.Value)
            {
                var timePicker = new TimePicker();
                timePicker.Show(selected, time =>
                {
                    // Writing into the context before OnDateChosen lets Time or Date read the
                    // picked value when the callback fires.
                    _dateTimeContext.Selected = time;
                    OnDateChosen();
                });
            }
            else if (!ChooseTimeVisible.Value)
            {
                var datePicker = new UiDatePicker();
                datePicker.Show(selected, _dateTimeContext.MinDate, _dateTimeContext.MaxDate, dateTime =>
                {
                    _dateTimeContext.Selected = dateTime;
                    OnDateChosen();    
                });
            }
        }
        /// <summary>
        /// Hides the popup and returns true.
        /// </summary>
        bool IBackable.OnBack()
        {
            ChooseDateTimeVisible.Value = false;
            return true;
        }
    }
}
