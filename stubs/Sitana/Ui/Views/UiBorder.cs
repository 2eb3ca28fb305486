// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Interfaces;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiBorder : UiContainer
    {
        protected bool ProcessGestureBeforeChildren;

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);
    }
}
