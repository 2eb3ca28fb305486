// Stand-in for the Android API: the android.text.format namespace, imported by the code but not used.
namespace Android.Text.Format
{
    internal static class Namespace { }
}
