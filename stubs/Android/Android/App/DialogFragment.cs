// Stand-in for the Android API: android.app.DialogFragment. Show attaches it to the activity,
// builds its dialog and shows it at once (the system would do so on its next frame).
using Android.OS;

namespace Android.App
{
    public class DialogFragment : Java.Lang.Object
    {
        public Activity Activity { get; private set; }

        public Dialog Dialog { get; private set; }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag)
        {
            Activity = manager.Activity;
            manager.Add(tag, this);
            Dialog = OnCreateDialog(null);
            Dialog.Dismissed += () => manager.Remove(this);
            Dialog.Show();
        }
    }
}
