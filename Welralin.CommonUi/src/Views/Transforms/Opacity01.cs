/*
 * Provides a transition effect that leaves the geometry unchanged and switches opacity between
 * almost invisible (0.01) and fully opaque, with no fade in between. Parse stores the Mode
 * attribute, Init resolves it with Show as the default, Get maps the transition progress to an
 * opacity, and Reverse returns an effect with the opposite mode.
 */
using Microsoft.Xna.Framework;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Transforms;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views.Transforms
{
    public class Opacity01 : TransitionEffect
    {
        Mode _mode;

        enum Mode { Show, Hide };

        public static void Parse(XNode node, DefinitionFile file)
        {
            DefinitionParser definition = new DefinitionParser(node);

            file["Mode"] = definition.ParseEnum<Mode>("Mode");
        }
        public override void Get(double transition, Rectangle containerRect, Rectangle elementRect, out Matrix transform, out float opacity)
        {
            transform = Matrix.Identity;

            // The check is for exact end values: Show is opaque only at 1 and Hide is faint only
            // at 0. For example, at 0.5 Show gives 0.01 and Hide gives 1.
            opacity = _mode == Mode.Show ? (transition == 1 ? 1f : 0.01f) : (transition == 0 ? 0.01f : 1f);
        }

        protected override void Init(UiController controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);

            _mode = DefinitionResolver.Get(controller, binding, definition["Mode"], Mode.Show);
        }

        public override TransitionEffect Reverse()
        {
            return new Opacity01
            {
                _mode = _mode == Mode.Show ? Mode.Hide : Mode.Show
            };
        }
    }
}
