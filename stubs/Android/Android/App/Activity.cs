// Stand-in for the Android API: android.app.Activity. The host drives the lifecycle through the
// Perform* methods, as the system does on a device.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : Context
    {
        public Activity() { FragmentManager = new FragmentManager(this); }

        public FragmentManager FragmentManager { get; }

        public bool IsFinishing { get; private set; }

        /// <summary>The intent the activity was started with (the launcher's, or a tapped notification's).</summary>
        public Intent Intent { get; set; } = new Intent(Intent.ActionMain);

        /// <summary>Permissions asked for with RequestPermissions, oldest first; the host grants them in GrantedPermissions.</summary>
        public IList<string> RequestedPermissions { get; } = new List<string>();

        public void PerformCreate(Bundle savedInstanceState = null) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformRestart() => OnRestart();

        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        public void PerformDestroy() => OnDestroy();

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnStart() { }

        protected virtual void OnResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnStop() { }

        protected virtual void OnRestart() { }

        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>By default back finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        protected virtual void OnDestroy() { }

        public void Finish() => IsFinishing = true;

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            foreach (string permission in permissions)
                RequestedPermissions.Add(permission);
        }
    }
}
