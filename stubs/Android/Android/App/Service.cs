// Stand-in for the Android API: android.app.Service.
using Android.Content;

namespace Android.App
{
    public class Service : Context
    {
    }
}
