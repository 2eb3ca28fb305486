/*
 * Backs the placeholder shown in an empty panel, with actions that add a table, instrument, chart,
 * session statistics, alerts manager, new alert or pasted tab. The constructor fixes the margins
 * from the panel's height and width flags. Init must then supply the content before a visible
 * Update or any action runs, because they read _content. Init caches which content kinds the panel
 * type allows, and each Update while visible combines those cached flags with current global state
 * to set the Can* values.
 */
using System;
using System.Linq;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Cs;
using ElteVex;
using Welralin.CommonUi.Controllers.Content;
using Welralin.CommonUi.Views;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi.Controllers.Alerts;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Panels;
using static Welralin.CommonUi.Views.UiDispositionAndContent;

namespace Welralin.CommonUi
{
    public class EmptyController : UiController
    {
        #region public properties

        public readonly SharedValue<bool> CanAddTable = new SharedValue<bool>(false);
        public readonly SharedValue<bool> CanPasteTab = new SharedValue<bool>(false);
        public readonly SharedValue<bool> CanAddSessionStatistics = new SharedValue<bool>(false);
        public readonly SharedValue<bool> CanAddAlertsManager = new SharedValue<bool>(false);

        public readonly Margin LabelMargin;
        public readonly Margin BorderMargin;

        #endregion

        #region protected fields

        protected EmptyContent _content;
        /// <summary>
        /// Cached in Init from the panel type's flags; Update combines each one with live
        /// availability.
        /// </summary>
        private bool _canAddTable;
        private bool _canAddSessionStatistics;
        private bool _canAddAlertsManager;

        #endregion

        public EmptyController(bool highPanel, bool widePanel)
        {
            LabelMargin = new Margin(0, 75, 0, 0);
            BorderMargin = new Margin(0, 80, 0, 0);

            // Wide panels get 50 on both the left and right of the border margin.
            if (widePanel)
            {
                BorderMargin._left = BorderMargin._right = new Length(50, 0, 0, 0, 0);
            }

            // Panels that are not high replace the top margins with 20 for the label and 30 for
            // the border.
            if (!highPanel)
            {
                LabelMargin._top = new Length(20, 0, 0, 0, 0);
                BorderMargin._top = new Length(30, 0, 0, 0, 0);
            }
        }

        public virtual void Init(EmptyContent content)
        {
            _content = content;
            _canAddTable = _content.PanelController.PanelType.HasFlag(PanelType.Table);                
            _canAddSessionStatistics = _content.PanelController.PanelType.HasFlag(PanelType.Statistics);
            _canAddAlertsManager = _content.PanelController.PanelType.HasFlag(PanelType.AlertsManager);
        }

        public bool CanEnableAddAlertsManager()
        {
            // Requires both the AlertsManager flag on the panel type and cloud availability.
            return HasContentType("AlertsManager") && Services.Get<AppBehavior>().CloudAvailable;
        }

        public bool HasContentType(string type)
        {
            // Lets markup pass combined flags with '+'. For example, "Table+Statistics" becomes
            // "Table,Statistics", which Enum.TryParse reads as both flags combined.
            type = type.Replace('+', ',');

            if (!Enum.TryParse<PanelType>(type, out PanelType panelType))
            {
                // Names that do not parse fall back to PanelType.None.
                panelType = PanelType.None;
            }

            // With a combined value, HasFlag is true only when the panel type has every listed
            // flag.
            return _content.PanelController.PanelType.HasFlag(panelType);
        }

        protected override void Update(float time)
        {
            base.Update(time);

            // Availability is polled on each update, but only while the view is visible.
            if (View.Visible)
            {
                // A table can be added only if the panel allows it and the shared table content is
                // not attached to a view.
                CanAddTable.Value = _canAddTable && Singleton<PanelsContentManager>.Instance.TableContent.View == null;
                // Pasting needs cut content that accepts this panel's type.
                CanPasteTab.Value = MainController.Current.CutPanelContent != null && MainController.Current.CutPanelContent.CanAttachPanel(_content.PanelController.PanelType);
                CanAddSessionStatistics.Value = _canAddSessionStatistics && SinglePanelContent<SessionStatisticsController, SessionStatisticsContent>.CanAddContent;
                CanAddAlertsManager.Value = _canAddAlertsManager && SinglePanelContent<AlertsManagerController, AlertsManagerContent>.CanAddContent;
            }
        }

        public void AddTable()
        {
            _content.PanelController.AddContent(Singleton<PanelsContentManager>.Instance.TableContent);
        }

        #region UiEvents

        public void AddInstrument()
        {
            var side = Side.Right;

            // Panel ids containing "Left", and the "BigPanel" id, open the chooser on the left;
            // all others open it on the right.
            if (_content.PanelId.Contains("Left") || _content.PanelId == "BigPanel")
            {
                side = Side.Left;
            }

            ChooseAssetController.Show(side, symbol =>
            {
                // The chosen symbol becomes mobile combined content when the MobileLayout global
                // is set, and instrument content otherwise.
                if (Singleton<GlobalVariables>.Instance.Get<bool>("MobileLayout"))
                    _content.PanelController.AddContent(new MobileDetailsTransactionsOffersContent(symbol));
                else
                    _content.PanelController.AddContent(new InstrumentContent(symbol));
            });
        }




        public void AddChart()
        {
            ChooseAssetController.Show(Side.Left, symbol => _content.PanelController.AddContent(new ChartContent(symbol)));
        }

        public void PasteTab()
        {
            _content.PanelController.PasteTab(_content);
        }

        public void AddSessionStatistics()
        {
            // Shown through the single-instance content helper, keyed by this panel's id.
            SinglePanelContent<SessionStatisticsController, SessionStatisticsContent>.Show(_content.PanelId);
        }

        public void CreateNewAlert()
        {
            // Leaves full screen before showing the alert editor.
            MainController.Current.CloseFullScreen();
            AlertEditController.Show(Side.Left);
        }

        public void AlertsManager()
        {
            SinglePanelContent<AlertsManagerController, AlertsManagerContent>.Show(_content.PanelId);
        }

        #endregion
    }
}
