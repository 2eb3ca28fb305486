// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn. An HTML view shows its text without
// the tags, each link as "text (address)"; a tap follows its first link (UrlClick, $url).
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiHtmlView : UiRichView
    {
        public delegate void ImageLoadedDelegate(Texture2D texture);

        static readonly Regex _link = new Regex("<a [^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.IgnoreCase);

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiRichView.Parse(node, file);
            file["UrlClick"] = new DefinitionParser(node).ParseDelegate("UrlClick");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            RegisterDelegate("UrlClick", definition["UrlClick"]);
            return true;
        }

        protected override void OnGesture(Gesture gesture)
        {
            Match link = _link.Match(Text ?? "");
            if (gesture.GestureType == GestureType.Tap && link.Success)
                CallDelegate("UrlClick", new InvokeParam("url", link.Groups[1].Value));
        }

        internal override string ScreenValue => Regex.Replace(_link.Replace(Text ?? "", "$2 ($1)"), "<[^>]*>", "");
    }
}
