/*
 * Base for instrument content that attaches only to mobile panels and builds its details view
 * once.
 */
using ElteVex;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;

namespace Welralin.CommonUi.Controllers.Content
{
    public class MobileInstrumentContent : InstrumentContent
    {
        public MobileInstrumentContent() { }

        public MobileInstrumentContent(Symbol symbol)
            : base(symbol)
        {
        }

        public override bool CanAttachPanel(PanelType panelType)
        {
            // HasFlag is true whenever the Mobile bit is set, even combined with other flags.
            return panelType.HasFlag(PanelType.Mobile);
        }

        public override bool GenerateView(TabbedPanelController panelController)
        {
            GenerateViewData(panelController);
            // Short-circuits: an existing View returns false without calling GenerateDetailsView.
            return View == null && GenerateDetailsView();
        }
    }
}
