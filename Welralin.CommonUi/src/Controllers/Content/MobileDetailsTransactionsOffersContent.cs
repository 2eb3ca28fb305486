/*
 * Mobile instrument content that turns off advanced chart settings and creates the same content
 * type for a new symbol; all view building comes from MobileInstrumentContent.
 */
using ElteVex;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Content;
using Sitana.Framework.Misc;

namespace Welralin.CommonUi.Controllers.Content
{
    public class MobileDetailsTransactionsOffersContent : MobileInstrumentContent
    {
        public MobileDetailsTransactionsOffersContent()
        {

        }

        public MobileDetailsTransactionsOffersContent(Symbol symbol)
            : base(symbol) { }

        public override bool HasAdvancedChartSettings
        {
            get { return false; }
        }

        /// <summary>
        /// Switching symbol keeps this content type.
        /// </summary>
        protected override InstrumentContent CreateNewInstrumentContent(Symbol symbol)
        {
            return new MobileDetailsTransactionsOffersContent(symbol);
        }
    }
}
