// Stand-in for the Sitana framework's application core (AppMain, UiUnit, StylesManager),
// headless. AppMain is the phone for a host: a fixed screen size (a placeholder GraphicsDevice
// that only knows its viewport), the main view loaded from a definition, a loop method the host
// calls every frame, taps/typing/back by view id, and the screen as text.
namespace Sitana.Framework.Ui.Core
{
    public static class UiUnit
    {
        public enum ScalingMode { Actual, Proportional }

        public static double Unit = 1;
        public static double FontUnit = 1;
        public static ScalingMode FontScaling = ScalingMode.Actual;
    }
}
