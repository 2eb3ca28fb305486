// Stand-in for the Sitana framework's view definition files, headless: a definition is an XML
// element whose name is a class (Sitana's or the app's, by short or full name); the class's static
// Parse(XNode, DefinitionFile) stores its attributes as definition values, and CreateInstance
// builds the object and calls its Init.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public class DefinitionFileWithStyle
    {
        readonly DefinitionFile _file;

        public DefinitionFileWithStyle(DefinitionFile file, Type type) { _file = file; }

        public object this[string key] => _file[key];
    }
}
