// Stand-in for the Android API: android.Manifest.permission names.
namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}
