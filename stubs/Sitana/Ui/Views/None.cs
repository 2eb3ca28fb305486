// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using Microsoft.Xna.Framework;

namespace Sitana.Framework.Ui.Views.TransitionEffects
{
    public class None : TransitionEffect
    {
        public override void Get(double transition, Rectangle containerRect, Rectangle elementRect, out Matrix transform, out float opacity)
        {
            transform = Matrix.Identity;
            opacity = 1;
        }

        public override TransitionEffect Reverse() => new None();
    }
}
