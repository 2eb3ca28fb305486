// Stand-in for the Android API: android.app.TimePickerDialog. Nothing is picked by itself: the
// host or a test answers with Pick (the user's choice and OK) or Cancel.
using Android.Content;

namespace Android.App
{
    public class TimePickerDialog : AlertDialog
    {
        private readonly IOnTimeSetListener _listener;
        private readonly Android.Widget.TimePicker _picker;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView)
            : this(context, 0, listener, hourOfDay, minute, is24HourView) { }

        public TimePickerDialog(Context context, int themeResId, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            _listener = listener;
            ContentView = _picker = new Android.Widget.TimePicker(hourOfDay, minute);
        }

        /// <summary>The time the dialog shows (read by the host).</summary>
        public Android.Widget.TimePicker Picker => _picker;

        /// <summary>Sets the time, closes the dialog and reports the time.</summary>
        public void Pick(int hourOfDay, int minute)
        {
            _picker.Hour = hourOfDay;
            _picker.Minute = minute;
            Dismiss();
            _listener?.OnTimeSet(_picker, hourOfDay, minute);
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(Android.Widget.TimePicker view, int hourOfDay, int minute);
        }
    }
}
