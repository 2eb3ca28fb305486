// Stand-in for the Sitana framework's Android game activity, the base of the app's activity:
// headless it is a plain Android activity (stubs/Android); the host runs its lifecycle.
namespace Sitana.Framework.UI.Android
{
    public class AndroidGameActivity : global::Android.App.Activity
    {
    }
}
