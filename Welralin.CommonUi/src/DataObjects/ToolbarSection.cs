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
        /// selected enables the item; checkbox shows it as selected (the names the alerts manager uses).
        /// </summary>
        public void AddItem(string title, string iconFileName, bool selected, EmptyArgsVoidDelegate onClick, bool checkbox = false)
        {
            Items.Add(new ToolbarItem(title, iconFileName, selected, onClick, checkbox));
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
