// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public interface ISelectorContext
    {
        string Text { get; }
    }
}
