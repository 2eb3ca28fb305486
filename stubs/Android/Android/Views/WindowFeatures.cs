// Stand-in for the Android API: android.view.Window feature ids.
namespace Android.Views
{
    public enum WindowFeatures
    {
        NoTitle = 1,
    }
}
