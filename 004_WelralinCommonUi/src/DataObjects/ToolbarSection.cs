using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Misc;
using Sitana.Framework.Content;

namespace Welralin.CommonUi.DataObjects
{

    public class ToolbarSection
    {
        public readonly string Name;
        public readonly ItemsList<ToolbarItemEmpty> Items = new ItemsList<ToolbarItemEmpty>();

        public ToolbarSection(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The icon is loaded here, at add time, not when the item is shown.
        /// </summary>
        public void AddItem(string name, string icon, bool enabled, EmptyArgsVoidDelegate action, bool selected = false)
        {
            Items.Add(new ToolbarItem(name, icon, enabled, action, selected));
        }

        /// <summary>
        /// Adds a blank cell, used by Toolbar.Prepare for padding.
        /// </summary>
        public void AddEmpty()
        {
            Items.Add(new ToolbarItemEmpty());
        }
    }

}
