// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public abstract class TransitionEffect
    {
        public static void Parse(XNode node, DefinitionFile file) { }

        public abstract void Get(double transition, Rectangle containerRect, Rectangle elementRect, out Matrix transform, out float opacity);

        public abstract TransitionEffect Reverse();

        protected virtual void Init(UiController controller, object binding, DefinitionFile definition) { }

        internal void DoInit(UiController controller, object binding, DefinitionFile definition) => Init(controller, binding, definition);
    }
}
