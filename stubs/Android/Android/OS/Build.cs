// Stand-in for the Android API: android.os.Build. The device's values are settings of the host.
namespace Android.OS
{
    public static class Build
    {
        /// <summary>The build fingerprint; none by default.</summary>
        public static string Fingerprint { get; set; }

        public static class VERSION
        {
            /// <summary>The API level the code sees; a current phone by default.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        O = 26,
        P = 28,
        S = 31,
        Tiramisu = 33,
    }
}
