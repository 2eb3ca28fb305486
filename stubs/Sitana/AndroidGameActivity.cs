// Stand-in for the Sitana framework's Android game activity, the base of the app's activity:
// headless it is a plain Android activity (stubs/Android); the host runs its lifecycle. As on the
// phone, the game hears of the activity's pause and resume (it is deactivated and activated).
using System;

namespace Sitana.Framework.UI.Android
{
    public class AndroidGameActivity : global::Android.App.Activity
    {
        public static event EventHandler Paused;
        public static event EventHandler Resumed;

        protected override void OnPause()
        {
            base.OnPause();
            Paused?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Resumed?.Invoke(this, EventArgs.Empty);
        }
    }
}
