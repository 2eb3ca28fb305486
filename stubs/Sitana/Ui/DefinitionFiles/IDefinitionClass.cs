// Stand-in for the Sitana framework's view definition files, headless: a definition is an XML
// element whose name is a class (Sitana's or the app's, by short or full name); the class's static
// Parse(XNode, DefinitionFile) stores its attributes as definition values, and CreateInstance
// builds the object and calls its Init.
using Sitana.Framework.Ui.Controllers;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public interface IDefinitionClass
    {
        bool Init(UiController controller, object binding, DefinitionFile definition);
    }
}
