/*
 * Static entry points for opening or closing the single alert popup. Each call is queued with
 * UiTask.BeginInvoke instead of running on the caller's thread, and then forwarded to
 * AlertEventMessageBoxController.Current, which must already exist when the queued action runs.
 */
using AlertsModule.DataObjects;
using ElteVex;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;

namespace Welralin.CommonUi.Controllers.Alerts
{
    public class AlertEventMessageBox
    {

        public static void Message(AlertDefinitionData alertEventData, AlertEventGenerate alert, Symbol symbol, SymbolProperties properties)
        {


            UiTask.BeginInvoke(() =>
            {
                AlertEventMessageBoxController.Current.Show(alertEventData, alert, symbol, properties);
            });
        }

        public static void Close()
        {
            UiTask.BeginInvoke(() =>
            {
                AlertEventMessageBoxController.Current.CloseMessageBox();
            });
        }
    }
}
