// Stand-in for the Sitana framework's application core (AppMain, UiUnit, StylesManager),
// headless. AppMain is the phone for a host: a fixed screen size (a placeholder GraphicsDevice
// that only knows its viewport), the main view loaded from a definition, a loop method the host
// calls every frame, taps/typing/back by view id, and the screen as text.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sitana.Framework.Content;

namespace Sitana.Framework.Ui.Core
{
    /// <summary>Styles: XML files of &lt;Style Name="..." Attribute="value" .../&gt; elements; a
    /// definition element with Style="Name" takes the attributes it does not set from the style.</summary>
    public class StylesManager
    {
        readonly Dictionary<string, Dictionary<string, string>> _styles = new Dictionary<string, Dictionary<string, string>>();

        public void LoadStyles(string path, bool replace)
        {
            XDocument doc;
            using (Stream stream = ContentLoader.Current.Open(path.EndsWith(".xml") ? path : path + ".xml"))
                doc = XDocument.Load(stream);
            lock (_styles)
                foreach (XElement style in doc.Root.Elements())
                {
                    string name = (string)style.Attribute("Name");
                    if (name == null || (!replace && _styles.ContainsKey(name))) continue;
                    _styles[name] = style.Attributes().Where(a => a.Name != "Name").ToDictionary(a => a.Name.LocalName, a => a.Value);
                }
        }

        public Dictionary<string, string> Get(string name)
        {
            lock (_styles) return _styles.TryGetValue(name, out var style) ? style : null;
        }
    }
}
