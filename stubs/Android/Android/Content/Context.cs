// Stand-in for the Android API: android.content.Context. Receivers, permissions and started
// activities are process-wide, as they are on the device.
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        private static readonly Context _application = new Context();

        /// <summary>The app's package name (from its manifest on a device); a setting of the host.</summary>
        public static string AppPackageName { get; set; } = "com.welralin.app";

        /// <summary>Granted permissions. USE_FINGERPRINT is granted at install; runtime ones are not.</summary>
        public static ISet<string> GrantedPermissions { get; } = new HashSet<string> { Manifest.Permission.UseFingerprint };

        /// <summary>Every intent passed to StartActivity, oldest first.</summary>
        public static IList<Intent> StartedActivities { get; } = new List<Intent>();

        public string PackageName => AppPackageName;

        public Context ApplicationContext => _application;

        public Resources Resources => Resources.App;

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (_receivers)
                _receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (_receivers)
                if (_receivers.RemoveAll(r => r.Key == receiver) == 0)
                    throw new Java.Lang.Exception("IllegalArgumentException: Receiver not registered");
        }

        /// <summary>Delivers the intent to every registered receiver whose filter has its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            KeyValuePair<BroadcastReceiver, IntentFilter>[] receivers;
            lock (_receivers)
                receivers = _receivers.Where(r => r.Value.HasAction(intent.Action)).ToArray();
            foreach (var r in receivers)
                r.Key.OnReceive(this, intent);
        }

        public Java.Lang.Object GetSystemService(string name) => name == NotificationService ? NotificationManager.Instance : null;

        public Permission CheckSelfPermission(string permission)
        {
            lock (GrantedPermissions)
                return GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;
        }

        public void StartActivity(Intent intent)
        {
            lock (StartedActivities)
                StartedActivities.Add(intent);
        }
    }
}
