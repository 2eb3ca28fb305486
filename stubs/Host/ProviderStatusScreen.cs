// Stand-in for the phone's screen: what a drawn connection status shows (UiProviderStatus draws
// nothing headless), read from the view's own fields: the state of its provider, the colour its
// icon takes for that state and the time of the provider's last message.
using Sitana.Framework;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;

namespace Host
{
    static class ProviderStatusScreen
    {
        public static string Text(UiView view)
        {
            if (!(view is UiProviderStatus) || !(ChartScreen.Get(view, "_provider") is NomServiceProvider provider))
                return null;
            string state = UiStatusAnalyzer.StatusToString(provider.ProviderStatus, provider.DelayInSecond);
            if (ChartScreen.Get(view, "_currentStatusColor") is ColorWrapper color)
                state += string.Format(" (#{0:x2}{1:x2}{2:x2})", color.Value.R, color.Value.G, color.Value.B);
            return state + " " + ChartScreen.Get(view, "_hour") + ":" + ChartScreen.Get(view, "_minutes") + ":" + ChartScreen.Get(view, "_seconds");
        }
    }
}
