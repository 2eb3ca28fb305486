// Stand-in for the Sitana framework's text dictionary (Sitana.Framework.Ui.Core.AppDictionary
// and StringsManager): texts by ":Key", read from dictionary files under the content root.
using System;
using System.Collections.Generic;
using System.IO;
using Sitana.Framework.IO;

namespace Sitana.Framework.Ui.Core
{
    public class StringsManager : AppDictionary
    {
    }
}
