using Sitana.Framework;

namespace Welralin.CommonUi.BiometricAuthentication
{
    /// <summary>
    /// The running game's activity (FingerprintHelper opens the system settings from it).
    /// </summary>
    internal static class Game
    {
        public static Android.App.Activity Activity => Platform.MainActivity();
    }
}
