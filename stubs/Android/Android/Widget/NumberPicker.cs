// Stand-in for the Android API: android.widget.NumberPicker (one spinner of a date or time picker).
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Widget
{
    public class NumberPicker : ViewGroup
    {
        // Android's private divider drawable, set by the code through reflection.
        private Drawable mSelectionDivider = null;

        internal NumberPicker(string idName)
        {
            Id = Android.Content.Res.Resources.System.IdOf("android", "id", idName);
            AddView(new View()); // the spinner's text field
        }

        internal Drawable SelectionDivider => mSelectionDivider;
    }
}
