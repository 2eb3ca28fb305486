// Stand-in for the Android API: android.graphics.drawable.Drawable.
namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
    }
}
