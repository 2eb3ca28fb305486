// Stand-in for the Android API: android.widget.TimePicker.
using Android.Views;

namespace Android.Widget
{
    public class TimePicker : ViewGroup
    {
        internal TimePicker(int hour, int minute)
        {
            Id = Android.Content.Res.Resources.System.IdOf("android", "id", "timePicker");
            AddView(new NumberPicker("hour"));
            AddView(new NumberPicker("minute"));
            Hour = hour;
            Minute = minute;
        }

        /// <summary>
        /// Only stored; Android's setter also moves its spinners.
        /// </summary>
        public int Hour { get; set; }

        public int Minute { get; set; }
    }
}
