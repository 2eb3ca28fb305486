// Stand-in for the Android API: android.app.DatePickerDialog. Nothing is picked by itself: the
// host or a test answers with Pick (the user's choice and OK) or Cancel.
using Android.Content;
using Android.Widget;

namespace Android.App
{
    public class DatePickerDialog : AlertDialog
    {
        private readonly IOnDateSetListener _listener;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth)
            : this(context, 0, listener, year, month, dayOfMonth) { }

        public DatePickerDialog(Context context, int themeResId, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            _listener = listener;
            ContentView = DatePicker = new DatePicker(year, month, dayOfMonth);
        }

        public DatePicker DatePicker { get; }

        /// <summary>Sets the date (month 0-based; kept within the picker's limits), closes the dialog and reports the date.</summary>
        public void Pick(int year, int month, int dayOfMonth)
        {
            DatePicker.UpdateDate(year, month, dayOfMonth);
            Dismiss();
            _listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }
}
