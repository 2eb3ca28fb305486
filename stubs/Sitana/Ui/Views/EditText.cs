// Stand-in for the Sitana framework's button drawables, headless: they read their definition
// values; drawing does nothing.
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views.ButtonDrawables
{
    public class EditText : Text
    {
        public static new void Parse(XNode node, DefinitionFile file) => Text.Parse(node, file);
    }
}
