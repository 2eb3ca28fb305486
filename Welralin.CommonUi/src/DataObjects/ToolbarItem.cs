/*
 * Clickable toolbar entry that splits its label into one or two lines, loads its icon texture at
 * construction, and on click runs its action and then closes the toolbar.
 */
using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Misc;
using Sitana.Framework.Content;

namespace Welralin.CommonUi.DataObjects
{
    public class ToolbarItem: ToolbarItemEmpty
    {
        public readonly Texture2D Icon;
        public readonly string Text = string.Empty;
        public readonly string Line1 = string.Empty;
        public readonly string Line2 = string.Empty;
        public readonly bool Enabled;
        private readonly EmptyArgsVoidDelegate _action;
        public readonly bool Selected;


        public ToolbarItem(string name, string icon, bool enabled, EmptyArgsVoidDelegate action)
            : this(name, icon, enabled, action, false)
        { }

        public ToolbarItem(string name, string icon, bool enabled, EmptyArgsVoidDelegate action, bool selected)
        {
            Enabled = enabled;

            // "Buy\nNow" gives Line1 "Buy", Line2 "Now" and an empty Text; parts after the second
            // are dropped, and a null name throws.
            string[] parts = name.Split('\n');

            if (parts.Length > 1)
            {
                Line1 = parts[0];
                Line2 = parts[1];
            }
            else
            {
                Text = name;
            }

            // A null icon leaves Icon null.
            if (icon != null)
            {
                Icon = ContentLoader.Current.Load<Texture2D>(icon);
            }

            Selected = selected;
            _action = action;
        }

        public void DoAction()
        {
            if (_action != null)
            {
                _action();
            }

            // Closes ToolbarController.Current even when there is no action.
            ToolbarController.Current.Close();
        }
    }

}
