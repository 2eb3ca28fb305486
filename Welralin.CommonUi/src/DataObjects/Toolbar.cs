/*
 * Toolbar model made of named sections of items. Compute measures the longest section, and Prepare
 * pads shorter sections with empty items so the rows line up.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Misc;
using Sitana.Framework.Content;
using System;
using System.Linq;
namespace Welralin.CommonUi.DataObjects
{
    public class Toolbar
    {
        public int ElementsPerLine { get; private set; }
        public readonly ItemsList<ToolbarSection> Sections = new ItemsList<ToolbarSection>();

        public delegate bool OnTouchDelegate(Vector2 position);

        public OnTouchDelegate OnTouchHandler;

        public ToolbarSection AddSection(string name)
        {
            var result = new ToolbarSection(name);
            Sections.Add(result);
            return result;
        }

        public void Clear()
        {
            Sections.Clear();
        }

        public void Compute()
        {
            ElementsPerLine = 0;
            for (int i = 0; i < Sections.Count; i++)
            {
                // With no sections, ElementsPerLine stays 0.
                ElementsPerLine = Math.Max(ElementsPerLine, Sections[i].Items.Count);
            }
        }

        /// <summary>
        /// Example: sections of 3 and 5 items with maxElementsPerLine 5 gain 2 and 0 empty items.
        /// Longer sections are not trimmed, and ElementsPerLine is not recomputed.
        /// </summary>
        public void Prepare(int maxElementsPerLine)
        {
            for (int i = 0; i < Sections.Count; i++)
            {
                ToolbarSection section = Sections[i];
                for (int j = section.Items.Count; j < maxElementsPerLine; j++)
                {
                    section.AddEmpty();
                }
            }
        }
    }

}
