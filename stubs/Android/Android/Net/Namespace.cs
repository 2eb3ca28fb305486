// Stand-in for the Android API: the android.net namespace, imported by the code but not used.
namespace Android.Net
{
    internal static class Namespace { }
}
