// Stand-in for the Sitana framework's button drawables, headless: they read their definition
// values; drawing does nothing.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;

namespace Sitana.Framework.Ui.Views.ButtonDrawables
{
    public struct DrawButtonInfo
    {
        public ButtonState ButtonState;
        public float EllapsedTime;
        public Texture2D Icon;
        public float Opacity;
        public Rectangle Target;
        public SharedString Text;
    }
}
