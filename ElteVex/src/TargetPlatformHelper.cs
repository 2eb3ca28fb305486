/*
 * Maps TargetPlatform values to fixed identifiers for the shared code: whether a platform is
 * Android, plus one code string for the provider side and one for the Norsavan side. Both string
 * mappings throw ArgumentException for any platform their switch does not list.
 */
using System;

namespace ElteVex
{
    /// <summary>
    /// Target wykorzystywalny w projektach wspólnych jako interfejs do targetu finalnego 
    /// (android, ios, windowsphone)
    /// </summary>
    #region TargetPlatform

    public static class TargetPlatformHelper
    {
        /// <summary>
        /// Phone and tablet Android both count; every other value returns false.
        /// </summary>
        public static bool IsAndroid(TargetPlatform platform)
        {
            switch (platform)
            {
                case TargetPlatform.Android:
                case TargetPlatform.AndroidTablet:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each of the six listed platforms gets its own code: phones take 1 to 3 and tablets 4 to
        /// 6, in the same platform order.
        /// </summary>
        public static string PlatformToProviderString(TargetPlatform targetPlatform)
        {
            switch (targetPlatform)
            {
                case TargetPlatform.iOS:
                    return "MBM1";

                case TargetPlatform.Android:
                    return "MBM2";

                case TargetPlatform.WindowsPhone:
                    return "MBM3";

                case TargetPlatform.iOsTablet:
                    return "MBM4";

                case TargetPlatform.AndroidTablet:
                    return "MBM5";

                case TargetPlatform.WindowsTablet:
                    return "MBM6";

                default:
                    throw new ArgumentException("targetPlatform");
            }
        }

        /// <summary>
        /// Phone variants start with _S and tablet variants with _T, followed by one letter that
        /// differs per platform family.
        /// </summary>
        public static string PlatformToNorsavanString(TargetPlatform targetPlatform)
        {
            switch (targetPlatform)
            {
                case TargetPlatform.iOS:
                    return "_SI";

                case TargetPlatform.Android:
                    return "_SA";

                case TargetPlatform.WindowsPhone:
                    return "_SW";

                case TargetPlatform.iOsTablet:
                    return "_TI";

                case TargetPlatform.AndroidTablet:
                    return "_TA";

                case TargetPlatform.WindowsTablet:
                    return "_TW";

                default:
                    throw new ArgumentException("targetPlatform");
            }
        }
    }
    #endregion
}
