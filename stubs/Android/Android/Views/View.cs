// Stand-in for the Android API: android.view.View (an id and a place in a tree; nothing is drawn).
namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public int Id { get; set; }

        internal ViewGroup Parent { get; set; }

        public virtual View FindViewById(int id) => id != 0 && id == Id ? this : null;

        public void Invalidate() { }
    }
}
