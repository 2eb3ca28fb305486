// Stand-in for the Android API: android.provider.Settings screen actions.
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionFingerprintEnroll = "android.settings.FINGERPRINT_ENROLL";
        public const string ActionSecuritySettings = "android.settings.SECURITY_SETTINGS";
    }
}
