/*
 * Base class for panel content that shows one view loaded from a definition file. Current is a
 * static in a generic class, so each TContent type keeps its own current instance. It is set when
 * a view is generated or the content is deserialized, and cleared on detach. GenerateView picks a
 * path from the panel id, asks the subclass for a controller and binds the view to it, and the
 * static Show methods hand instances to PanelsManager.
 */
using Welralin.CommonUi;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi
{
    public abstract class SinglePanelContent<TController, TContent> : PanelContent
        where TController : UiController
        where TContent : SinglePanelContent<TController, TContent>, new()
    {
        protected abstract string BigPanelPath { get; }

        protected abstract string NarrowPanelPath { get; }

        protected abstract string SmallPanelPath { get; }

        protected abstract PanelType PanelType { get; }

        protected abstract TController CreateController(string panelId);

        public static TContent Current { get; protected set; } = null;

        /// <summary>
        /// Current controller to which content is attached.
        /// Controller cannot be part of content serialization, since it is created and attached after content deserialization.
        /// </summary>
        public TController Controller { get; internal set; } = null;

        public static bool CanAddContent
        {
            get
            {
                // True when this content type has no current instance or the current one has not
                // generated its view yet.
                return (Current == null || Current.View == null);
            }
        }

        public override bool GenerateView(TabbedPanelController panelController)
        {
            base.GenerateView(panelController);

            // A view is built only once; later calls keep the existing view and only report
            // whether it exists.
            if (View == null)
            {
                string fullPanelPath = PreparePanelPath(panelController.Id);

                var contentView = ContentLoader.Current.Load<Sitana.Framework.Ui.DefinitionFiles.DefinitionFile>(fullPanelPath);

                if (contentView != null)
                {
                    // The controller is created before CreateInstance so the definition is
                    // instantiated against it; Current changes only after a definition was loaded.
                    Controller = CreateController(panelController.Id);
                    View = contentView.CreateInstance(Controller) as UiView;
                    View.Controller = Controller;
                    Current = (TContent)this;
                    return (View != null);
                }
            }

            return (View != null);
        }

        /// <summary>
        /// Checks run in order. The default small panel gets the narrow view, the default big panel
        /// the big view and the four corner panels the small view. Any other id falls back to the
        /// big view, so "TopLeftPanel" yields SmallPanelPath unless it is also a default panel id.
        /// </summary>
        private string PreparePanelPath(string panelControllerId)
        {
            if (panelControllerId == MainController.Current.DefaultSmallPanel)
            {
                return NarrowPanelPath;
            }
            else if (panelControllerId == MainController.Current.DefaultBigPanel)
            {
                return BigPanelPath;
            }
            else if (panelControllerId == "TopRightPanel" ||
                panelControllerId == "BottomRightPanel" ||
                panelControllerId == "BottomLeftPanel" ||
                panelControllerId == "TopLeftPanel")
            {
                return SmallPanelPath;
            }

            return BigPanelPath;
        }

        public override bool CanAttachPanel(PanelType panelType)
        {
            // HasFlag is true only when the offered panel type includes every bit of this
            // content's PanelType.
            return panelType.HasFlag(PanelType);
        }

        protected override void Deserialize(XNode node)
        {
            base.Deserialize(node);
            Current = (TContent)this;
        }

        public override void Dettach()
        {
            base.Dettach();
            Current = null;
        }

        public override int FillToolbar()
        {
            FillTabToolbar();
            return base.FillToolbar();
        }

        public static void Show(string panelId)
        {
            // Always a fresh instance; Current points to it only after its view is generated.
            TContent content = new TContent();
            Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.AddContent(panelId, content);
        }

        public static void Show()
        {
            // Reuses the current instance in the panel it already holds, or creates one for the
            // default big panel.
            if (Current == null)
            {
                Current = new TContent();
                Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.AddContent(MainController.Current.DefaultBigPanel, Current);
            }
            else
            {
                Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.AddContent(Current.PanelId, Current);
            }
        }

        public static bool CanShowHeaders(string panelId)
        {
            // Headers are hidden only in the four corner panels.
            return !(
                panelId == "TopLeftPanel" ||
                panelId == "TopRightPanel" ||
                panelId == "BottomLeftPanel" || 
                panelId == "BottomRightPanel"
                );
        }

    }
}
