// Stand-in for the Android API: android.os.Handler (only passed as null: callbacks run on the caller's thread).
namespace Android.OS
{
    public class Handler : Java.Lang.Object
    {
    }
}
