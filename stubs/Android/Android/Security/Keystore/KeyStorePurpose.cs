// Stand-in for the Android API: android.security.keystore.KeyProperties purposes.
using System;

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose
    {
        Encrypt = 1,
        Decrypt = 2,
        Sign = 4,
        Verify = 8,
    }
}
