// Stand-in for the Sitana framework's view definition files, headless: a definition is an XML
// element whose name is a class (Sitana's or the app's, by short or full name); the class's static
// Parse(XNode, DefinitionFile) stores its attributes as definition values, and CreateInstance
// builds the object and calls its Init.
using System;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public class DefinitionFileWithStyle
    {
        readonly DefinitionFile _file;

        public DefinitionFileWithStyle(DefinitionFile file, Type type) { _file = file; }

        public object this[string key] => _file[key];
    }
}
