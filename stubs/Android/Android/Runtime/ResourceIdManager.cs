// Stand-in for the Xamarin.Android runtime: Android.Runtime.ResourceIdManager. Resource ids are
// fixed here, so there is nothing to update.
namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
