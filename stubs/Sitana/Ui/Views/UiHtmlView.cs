// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Microsoft.Xna.Framework.Graphics;

namespace Sitana.Framework.Ui.Views
{
    public class UiHtmlView : UiRichView
    {
        public delegate void ImageLoadedDelegate(Texture2D texture);
    }
}
