// Stand-in for the Android API: android.content.pm.PackageManager permission results.
namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}
