// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using System;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>Shows one child at a time: the one at SelectedIndex (bindable).</summary>
    public class UiContentSlider : UiContainer
    {
        SharedValue<int> _selected = new SharedValue<int>(0);

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiContainer.Parse(node, file);
            file["SelectedIndex"] = new DefinitionParser(node).ParseInt("SelectedIndex");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            _selected = DefinitionResolver.GetShared(Controller, Binding, definition["SelectedIndex"], 0);
            return true;
        }

        public int SelectedIndex
        {
            get { return _selected.Value; }
            set { _selected.Value = value; AppMain.Current?.SetLayoutDirty(); }
        }

        public UiView SelectedChild
        {
            get { int i = SelectedIndex; return i >= 0 && i < _children.Count ? _children[i] : null; }
            set { int i = _children.IndexOf(value); if (i >= 0) SelectedIndex = i; }
        }

        public void ShowNext() { if (SelectedIndex < _children.Count - 1) SelectedIndex++; }
        public void ShowPrev() { if (SelectedIndex > 0) SelectedIndex--; }
        public void Switch(int index) => SelectedIndex = index;
        public void Switch(UiView view) => SelectedChild = view;

        public new void Insert(int index, UiView view) => base.Insert(index, view);

        public void RemoveAndInsertAt(UiView view, int index)
        {
            if (!_children.Remove(view)) return;
            _children.Insert(Math.Min(index, _children.Count), view);
        }
    }
}
