// Stand-in for the Sitana framework's base views (UiView, UiContainer, PositionParameters),
// headless: views hold their bound values, lifecycle (Init, OnAdded/OnRemoved, Update, display
// changes), ids registered in the controller, delegates bound to controller methods and a simple
// layout; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiContainer : UiView
    {
        protected List<UiView> _children = new List<UiView>();
        protected bool _clipChildren;

        public IEnumerable<UiView> Children => _children;
        public bool HasChildren => _children.Count > 0;
        internal override IEnumerable<UiView> ChildViews => _children;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            var p = new DefinitionParser(node);
            file["ClipChildren"] = p.ParseBoolean("ClipChildren");
            // Elements named "Class.Property" are properties read by the class itself.
            file["Children"] = node.Nodes.Where(n => !n.Tag.Contains(".")).Select(DefinitionFile.LoadFile).ToList();
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            // ClipChildren is read but never applied, since nothing is drawn headless; in Sitana
            // it limits the children's drawing to the container's bounds.
            _clipChildren = DefinitionResolver.Get(Controller, Binding, definition["ClipChildren"], false);
            foreach (DefinitionFile child in definition.Children)
            {
                UiView view = child.CreateInstance(Controller, Binding) as UiView;
                if (view != null) { view.Parent = this; _children.Add(view); }
            }
            return true;
        }

        public void Add(UiView view) => Insert(_children.Count, view);

        internal void Insert(int index, UiView view)
        {
            if (view == null) return;
            view.Parent = this;
            _children.Insert(Math.Min(index, _children.Count), view);
            if (IsAttached) view.DoAttach();
            AppMain.Current?.SetLayoutDirty();
        }

        public void Remove(UiView view)
        {
            if (view == null || !_children.Remove(view)) return;
            view.DoDetach();
            view.Parent = null;
            AppMain.Current?.SetLayoutDirty();
        }

        protected override void Update(float time)
        {
            base.Update(time);
            foreach (UiView child in _children.ToArray()) child.ViewUpdate(time);
        }

        public override Point ComputeSize(int width, int height)
        {
            Point size = base.ComputeSize(width, height);
            if (!PositionParameters.Width.IsAuto && !PositionParameters.Height.IsAuto) return size;
            foreach (UiView child in _children.Where(c => c.Visible))
            {
                Point c = child.ComputeSize(width, height);
                if (PositionParameters.Width.IsAuto) size.X = Math.Max(size.X, c.X);
                if (PositionParameters.Height.IsAuto) size.Y = Math.Max(size.Y, c.Y);
            }
            return size;
        }

        public virtual void RecalcLayout()
        {
            foreach (UiView child in _children.ToArray()) RecalcLayout(child);
        }

        public void RecalcLayout(UiView view)
        {
            try { view.Bounds = CalculateChildBounds(view); }
            catch (Exception e) { AppMain.LayoutError(view, e); }
            (view as UiContainer)?.RecalcLayout();
        }

        public void RecalculateAll() => RecalcLayout();
        public void ShouldRecalcLayout() => AppMain.Current?.SetLayoutDirty();

        /// <summary>Places a child in this view by its size, position, margin and alignment.</summary>
        protected virtual Rectangle CalculateChildBounds(UiView view)
        {
            var pp = view.PositionParameters;
            Rectangle area = pp.Margin.ComputeRect(new Rectangle(0, 0, Bounds.Width, Bounds.Height));
            Point auto = pp.Width.IsAuto || pp.Height.IsAuto ? view.ComputeSize(area.Width, area.Height) : Point.Zero;
            int w = pp.HorizontalAlignment == HorizontalAlignment.Stretch ? area.Width : pp.Width.IsAuto ? auto.X : pp.Width.Compute(area.Width);
            int h = pp.VerticalAlignment == VerticalAlignment.Stretch ? area.Height : pp.Height.IsAuto ? auto.Y : pp.Height.Compute(area.Height);
            int x = area.X + pp.X.Compute(area.Width), y = area.Y + pp.Y.Compute(area.Height);
            if (pp.HorizontalAlignment == HorizontalAlignment.Center) x = area.X + (area.Width - w) / 2;
            if (pp.HorizontalAlignment == HorizontalAlignment.Right) x = area.Right - w;
            if (pp.VerticalAlignment == VerticalAlignment.Center) y = area.Y + (area.Height - h) / 2;
            if (pp.VerticalAlignment == VerticalAlignment.Bottom) y = area.Bottom - h;
            return new Rectangle(x, y, w, h);
        }
    }
}
