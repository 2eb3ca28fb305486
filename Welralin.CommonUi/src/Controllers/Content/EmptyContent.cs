/*
 * Placeholder panel content with no toolbar and no title that can sit in any panel and is excluded
 * from serialization. Its controller class is supplied at runtime through RegisterControllerType
 * and built with flags taken from the hosting panel's id.
 */
using System;
using Welralin.CommonUi.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Content;

namespace Welralin.CommonUi.Controllers.Content
{
    public class EmptyContent : PanelContent
    {
        /// <summary>
        /// Must be registered before CreateController; the type must derive from EmptyController
        /// and have a constructor taking two bools, highPanel then widePanel.
        /// </summary>
        internal static Type _emptyControllerType;

        public static void RegisterControllerType(Type emptyControllerType)
        {
            _emptyControllerType = emptyControllerType;
        }

        internal EmptyController CreateController(bool highPanel, bool widePanel)
        {
            EmptyController c = Activator.CreateInstance(_emptyControllerType, highPanel, widePanel) as EmptyController;
            c.Init(this);
            return c;
        }

        public override bool HasToolbar
        {
            get { return false; }
        }

        public EmptyContent()
        {
            Title = string.Empty;
            Serializable = false;
        }

        public override bool GenerateView(TabbedPanelController panelController)
        {
            base.GenerateView(panelController);
            if (View == null)
            {
                DefinitionFile page = ContentLoader.Current.Load<DefinitionFile>("[VERSION]/Views/Empty");

                if (page != null)
                {
                    // "BigPanel" gives high and wide, "SmallPanel" gives high only, and any other
                    // id gives neither.
                    bool highPanel = panelController.Id == "BigPanel" || panelController.Id == "SmallPanel";
                    bool widePanel = panelController.Id == "BigPanel";
                    EmptyController controller = CreateController(highPanel, widePanel);
                    View = (UiView)page.CreateInstance(controller);
                    View.Controller = controller;
                    return View != null;
                }
            }
            // Unlike ChartContent, this also returns true when View already existed.
            return (View != null);
        }

        public override bool CanAttachPanel(PanelType panelType)
        {
            // Accepts every panel type.
            return (true);
        }
    }
}
