/*
 * Hosts the alerts manager as a single-instance panel with small, narrow and big layouts and its
 * own controller. Deserializing the panel records it as Current. The static ShowDefined and
 * ShowHistory methods open the panel and then use Current to switch its controller to a tab.
 * FillToolbar builds a toolbar section whose add, definitions and history items call into that
 * controller.
 */
using Android.Views;
using Welralin.CommonUi.Controllers.Alerts;
using Welralin.CommonUi.DataObjects;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Panels
{
    public class AlertsManagerContent : SinglePanelContent<AlertsManagerController, AlertsManagerContent>
    {
        public readonly System.IDisposable BelowChartPanelBinding;
        public override bool HasToolbar { get { return true; } }

        #region Public methods

        public AlertsManagerController AlertsManagerController { get; internal set; }

        public AlertsManagerContent()
        {
            Title = AppDictionary.Instance[":AlertsManagerTitle"];
        }

        public override bool CanAttachPanel(PanelType panelType)
        {
            // HasFlag lets a panel type that combines AlertsManager with other flags attach as
            // well.
            return panelType.HasFlag(PanelType.AlertsManager);
        }

        protected override void Deserialize(XNode node)
        {
            base.Deserialize(node);
            // Set after base deserialization so static callers reach the panel that was just
            // built.
            Current = this;
        }

        public override int FillToolbar()
        {
            ToolbarSection toolsSection = ToolbarController.Current.Toolbar.AddSection(
                AppDictionary.Instance[":AlertsManagerTitle"]);

            // The add item is always shown as selected; clicking it starts a new alert definition.
            toolsSection.AddItem(
                title: AppDictionary.Instance[":AlertsManagerToolbarAdd"],
                iconFileName: "Ui/Toolbar/Alerts/Add",
                selected: true,
                onClick: () =>
                {
                    Controller.NewDefinedAlert();
                },
                checkbox: false);

            // Definitions and history take opposite selection states from GeneratedTab, so exactly
            // one of the two tab items appears selected.
            toolsSection.AddItem(
                title: AppDictionary.Instance[":AlertsManagerToolbarDefinitions"],
                iconFileName: "Ui/Toolbar/Alerts/Defined",
                selected: Controller.GeneratedTab.Value,
                onClick: () =>
                {
                    Controller.ShowDefinedTab();
                },
                checkbox: false);

            toolsSection.AddItem(
                title: AppDictionary.Instance[":AlertsManagerToolbarHistory"],
                iconFileName: "Ui/Toolbar/Alerts/History",
                selected: !Controller.GeneratedTab.Value,
                onClick: () =>
                {
                    Controller.ShowHistoryTab();
                },
                checkbox: false);

            FillTabToolbar();

            return int.MaxValue;
        }

        /// <summary>
        /// The null check lets removal run when no binding is held.
        /// </summary>
        public void OnViewRemoved()
        {
            if(BelowChartPanelBinding != null)
            {
                BelowChartPanelBinding.Dispose();
            }
        }

        #endregion Public methods

        #region SinglePanelContent<> override methods

        protected override string SmallPanelPath
        {
            get { return "Views/Alerts/AlertsManagerSmall"; }
        }

        protected override string NarrowPanelPath
        {
            get { return "Views/Alerts/AlertsManagerNarrow"; }
        }

        protected override string BigPanelPath
        {
            get { return "Views/Alerts/AlertsManager"; }
        }

        protected override PanelType PanelType
        {
            get { return PanelType.AlertsManager; }
        }

        #endregion SinglePanelContent<> override methods

        #region Protected methods

        protected override AlertsManagerController CreateController(string panelId)
        {
            // panelId is not used; each call returns a new controller.
            return new AlertsManagerController();
        }

        #endregion Protected methods

        #region Public static methods

        public static void ShowDefined()
        {
            Show();

            // The tab switch is posted to run later rather than right after Show, and the
            // null-conditional calls skip it when no panel or controller exists by then.
            UiTask.BeginInvoke(() =>
            {
                Current?.Controller?.ShowDefinedTab();
            });
        }

        public static void ShowHistory()
        {
            Show();

            UiTask.BeginInvoke(() =>
            {
                Current?.Controller?.ShowHistoryTab();
            });
        }

        #endregion Public static methods

    }
}
