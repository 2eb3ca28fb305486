/*
 * Instrument content that shows a chart view and ties fullscreen mode to landscape orientation.
 * Toolbar visibility follows the fullscreen flag. The view is built once from the Chart
 * definition, with a ChartController that points back to this content.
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
    public class ChartContent : MobileInstrumentContent
    {
        protected override ContentType VisibleContent
        {
            get { return ContentType.Chart; }
        }

        public override bool CanEnterLandscape
        {
            get
            {
                return true;
            }
        }

        public override bool HasToolbar
        {
            get
            {
                // The toolbar is hidden while fullscreen.
                return !_fullscreen;
            }
        }

        public ChartContent()
        {
            // Both constructors set _canGoFullscreen to false.
            _canGoFullscreen = false;
        }

        /// <summary>
        /// A size wider than tall enters fullscreen, taller than wide leaves it, and a square size
        /// changes nothing.
        /// </summary>
        private void AppMain_Resized(int width, int height)
        {
            if (width > height && !_fullscreen)
            {
                ToggleFullscreen();
            }
            if (width < height && _fullscreen)
            {
                ToggleFullscreen();
            }
        }

        public ChartContent(Symbol symbol)
            : base(symbol)
        {
            _canGoFullscreen = false;
        }

        protected override InstrumentContent CreateNewInstrumentContent(Symbol symbol)
        {
            return new ChartContent(symbol);
        }

        public override void GoLandscape(bool landscape)
        {
            // XOR is true when the fullscreen state differs from the requested orientation: not
            // fullscreen with landscape true toggles once, and matching states toggle nothing.
            if (_fullscreen ^ landscape)
            {
                ToggleFullscreen();
            }
        }

        /// <summary>
        /// Returns true only when a view is newly created and attached; an existing View or a
        /// missing definition returns false.
        /// </summary>
        public override bool GenerateView(TabbedPanelController panelController)
        {
            GenerateViewData(panelController);
            if (View == null)
            {
                DefinitionFile page = ContentLoader.Current.Load<DefinitionFile>("[VERSION]/Views/Chart");

                if (page != null)
                {
                    ChartController controller = new ChartController(this);
                    View = (UiView)page.CreateInstance(controller);
                    View.Controller = controller;
                    Attach();
                    return View != null;
                }
            }
            return false;
        }
    }
}
