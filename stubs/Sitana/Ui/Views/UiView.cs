// Stand-in for the Sitana framework's base views (UiView, UiContainer, PositionParameters),
// headless: views hold their bound values, lifecycle (Init, OnAdded/OnRemoved, Update, display
// changes), ids registered in the controller, delegates bound to controller methods and a simple
// layout; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiView : IDefinitionClass
    {
        [Flags]
        public enum DirtyFlags { None = 0, Recalc = 1, RecalcAll = 2 }

        public static int DefaultShowTime = 0;
        public static int DefaultHideTime = 0;

        readonly Dictionary<string, object> _delegates = new Dictionary<string, object>();
        SharedValue<bool> _visible = new SharedValue<bool>(true);
        Rectangle _bounds;
        float? _displayVisibility;
        bool _displayed;

        public string Id { get; private set; }
        public SharedString Tag { get; private set; }
        UiController _controller;

        /// <summary>The controller of this view; a controller without a view takes this one as its view.</summary>
        public UiController Controller
        {
            get { return _controller; }
            set { _controller = value; if (value != null && value.View == null) value.View = this; }
        }
        public object Binding { get; private set; }
        public UiContainer Parent { get; internal set; }
        public PositionParameters PositionParameters { get; } = new PositionParameters();
        public Margin Margin => PositionParameters.Margin;
        public ColorWrapper BackgroundColor { get; private set; }
        public IBackgroundDrawable BackgroundDrawable { get; private set; }
        public GestureType EnabledGestures { get; set; }
        public event Action<bool> ViewDisplayChanged;
        internal bool IsAttached { get; private set; }

        public static void Parse(XNode node, DefinitionFile file)
        {
            var p = new DefinitionParser(node);
            file["Id"] = p.ParseString("Id"); // a list template may bind it: Id="{@Name}"
            file["Tag"] = p.ParseString("Tag");
            string controller = p.ValueOrNull("Controller");
            if (controller != null)
                file["Controller"] = TypeFinder.Find(controller) ?? throw new DefinitionException(node.NodeError("Unknown controller: " + controller));
            file["Binding"] = p.ParseString("Binding");
            file["Visible"] = p.ParseBoolean("Visible");
            file["Width"] = p.ParseLength("Width");
            file["Height"] = p.ParseLength("Height");
            file["X"] = p.ParseLength("X");
            file["Y"] = p.ParseLength("Y");
            file["Margin"] = p.ParseMargin("Margin");
            file["HorizontalAlignment"] = p.ParseEnum<HorizontalAlignment>("HorizontalAlignment");
            file["VerticalAlignment"] = p.ParseEnum<VerticalAlignment>("VerticalAlignment");
            file["BackgroundColor"] = p.ParseColor("BackgroundColor");
            // BackgroundDrawable="{Member}", or a "Class.BackgroundDrawable" element holding its definition.
            XNode drawable = node.Nodes.FirstOrDefault(n => n.Tag.EndsWith(".BackgroundDrawable") && n.Nodes.Count > 0);
            file["BackgroundDrawable"] = drawable != null ? DefinitionFile.LoadFile(drawable.Nodes[0]) : p.ParseString("BackgroundDrawable");
            foreach (string name in new[] { "ViewAdded", "ViewRemoved", "ViewResized" })
                file[name] = p.ParseDelegate(name);
        }

        /// <summary>Each child element of node is a definition of a class of the given type.</summary>
        public static void ParseDrawables(XNode node, DefinitionFile file, Type type, string name)
        {
            var list = new List<DefinitionFile>();
            foreach (XNode child in node.Nodes)
            {
                DefinitionFile d = DefinitionFile.LoadFile(child);
                if (!type.IsAssignableFrom(d.Class)) throw new DefinitionException(child.NodeError("Expected a " + type.Name));
                list.Add(d);
            }
            file[name] = list;
        }

        internal void SetBinding(object binding) => Binding = binding;

        bool IDefinitionClass.Init(UiController controller, object binding, DefinitionFile definition) => DoInit(controller, binding, definition);

        internal bool DoInit(object controller, object binding, DefinitionFile definition) => Init(controller, binding, definition);

        protected virtual bool Init(object controller, object binding, DefinitionFile definition)
        {
            var parent = controller as UiController;
            Binding = definition["Binding"] != null ? DefinitionResolver.Resolve(parent, binding, definition["Binding"]) : binding;
            if (definition["Controller"] is Type type)
            {
                var created = (UiController)Activator.CreateInstance(type, true);
                created.Parent = parent;
                created.View = this;
                Controller = created;
            }
            else Controller = parent;

            Id = DefinitionResolver.GetString(Controller, Binding, definition["Id"]);
            Tag = DefinitionResolver.GetSharedString(Controller, Binding, definition["Tag"]);
            if (Id != null) Controller?.Register(Id, this);

            _visible = DefinitionResolver.GetShared(Controller, Binding, definition["Visible"], true);
            var pp = PositionParameters;
            pp.WidthSet = definition["Width"] != null;
            pp.HeightSet = definition["Height"] != null;
            pp.Width = DefinitionResolver.Get(Controller, Binding, definition["Width"], pp.Width);
            pp.Height = DefinitionResolver.Get(Controller, Binding, definition["Height"], pp.Height);
            pp.X = DefinitionResolver.Get(Controller, Binding, definition["X"], Length.Zero);
            pp.Y = DefinitionResolver.Get(Controller, Binding, definition["Y"], Length.Zero);
            pp.Margin = DefinitionResolver.Get(Controller, Binding, definition["Margin"], new Margin());
            pp.HorizontalAlignment = DefinitionResolver.Get(Controller, Binding, definition["HorizontalAlignment"], HorizontalAlignment.Left);
            pp.VerticalAlignment = DefinitionResolver.Get(Controller, Binding, definition["VerticalAlignment"], VerticalAlignment.Top);
            BackgroundColor = DefinitionResolver.GetColorWrapper(Controller, Binding, definition["BackgroundColor"]);
            object drawableDef = definition["BackgroundDrawable"];
            BackgroundDrawable = (drawableDef is DefinitionFile drawableFile ? drawableFile.CreateInstance(Controller, Binding)
                                 : DefinitionResolver.GetValueFromMethodOrField(Controller, Binding, drawableDef)) as IBackgroundDrawable;
            foreach (string name in new[] { "ViewAdded", "ViewRemoved", "ViewResized" })
                RegisterDelegate(name, definition[name]);
            return true;
        }

        public bool Visible
        {
            get { return _visible.Value; }
            set { if (_visible.Value != value) { _visible.Value = value; AppMain.Current?.SetLayoutDirty(); } }
        }

        public float DisplayVisibility
        {
            get { return _displayVisibility ?? (Visible ? 1 : 0); }
            set { _displayVisibility = value; }
        }

        public virtual Rectangle Bounds
        {
            get { return _bounds; }
            set
            {
                bool resized = value.Size != _bounds.Size;
                _bounds = value;
                if (resized) { OnSizeChanged(); CallDelegate("ViewResized"); }
            }
        }

        public Rectangle ScreenBounds
        {
            get
            {
                Rectangle r = Bounds;
                if (Parent != null) r.Offset(Parent.ScreenBounds.Location);
                return r;
            }
        }

        /// <summary>Shown now: attached, visible up to the root and the selected page of any slider.</summary>
        public bool IsViewDisplayed
        {
            get
            {
                if (!IsAttached) return false;
                for (UiView v = this; v != null; v = v.Parent)
                    if (!v.Visible || (v is UiPage page && page.Closing) || (v.Parent is UiContentSlider slider && slider.SelectedChild != v)) return false;
                return true;
            }
        }

        public bool IsPointInsideView(Vector2 point, int margin = 0)
        {
            Rectangle r = ScreenBounds;
            r.Inflate(margin, margin);
            return r.Contains(point);
        }

        public virtual Point ComputeSize(int width, int height)
        {
            var pp = PositionParameters;
            return new Point(pp.Width.IsAuto ? 0 : pp.Width.Compute(width), pp.Height.IsAuto ? 0 : pp.Height.Compute(height));
        }

        protected void RegisterDelegate(string name, object definition) { if (definition != null) _delegates[name] = definition; }

        protected object CallDelegate(string name, params InvokeParam[] args)
        {
            object def;
            if (!_delegates.TryGetValue(name, out def)) return null;
            return def is MethodName method
                ? DefinitionResolver.Invoke(method, method.OnBinding ? Binding : HandlerOf(method.Name), Controller, Binding, this, args)
                : DefinitionResolver.Resolve(Controller, Binding, def, this, args);
        }

        /// <summary>The view's controller if it has the method, else the nearest parent that has it
        /// (the view of a nested controller reports to its parent, e.g. ViewAdded="{OnAdded($sender)}").</summary>
        UiController HandlerOf(string name)
        {
            for (UiController c = Controller; c != null; c = c.Parent)
                if (c.GetType().GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static).Any(m => m.Name == name)) return c;
            return Controller;
        }

        internal bool HasDelegate(string name) => _delegates.ContainsKey(name);
        internal object InvokeDelegate(string name, params InvokeParam[] args) => CallDelegate(name, args);

        protected virtual void OnAdded() { }
        protected virtual void OnRemoved() { }
        protected virtual void OnSizeChanged() { }
        protected virtual void OnViewDisplayChanged(bool isDisplayed) { }
        protected virtual void OnGesture(Gesture gesture) { }
        protected virtual void Update(float time) { }
        protected virtual void Draw(ref UiViewDrawParameters parameters) { }
        protected void DrawBackground(ref UiViewDrawParameters parameters) { }
        public void ViewDraw(ref UiViewDrawParameters parameters) { }

        internal void DoGesture(Gesture gesture) => OnGesture(gesture);

        public void ViewUpdate(float time)
        {
            bool displayed = IsViewDisplayed;
            if (displayed != _displayed)
            {
                _displayed = displayed;
                OnViewDisplayChanged(displayed);
                ViewDisplayChanged?.Invoke(displayed);
            }
            Update(time);
        }

        public void ViewRemoved() => DoDetach();

        internal virtual IEnumerable<UiView> ChildViews => Enumerable.Empty<UiView>();

        internal void DoAttach()
        {
            if (IsAttached) return;
            IsAttached = true;
            if (Id != null) Controller?.Register(Id, this);
            OnAdded();
            foreach (UiView child in ChildViews.ToArray()) child.DoAttach();
            if (Controller != null && Controller.View == this) Controller.DoAttach();
            CallDelegate("ViewAdded");
            AppMain.Current?.SetLayoutDirty();
        }

        internal void DoDetach()
        {
            if (!IsAttached) return;
            CallDelegate("ViewRemoved");
            foreach (UiView child in ChildViews.ToArray()) child.DoDetach();
            if (Controller != null && Controller.View == this) Controller.DoDetach();
            OnRemoved();
            IsAttached = false;
            if (Id != null) Controller?.Unregister(Id, this);
            if (UiEditBoxBase.CurrentlyFocused == this) UiEditBoxBase.CurrentlyFocused.Unfocus();
        }

        public void SetForceRecalcFlag() => AppMain.Current?.SetLayoutDirty();
        protected void SetForceRecalcFlag(DirtyFlags flags) => AppMain.Current?.SetLayoutDirty();
        protected void ShouldRecalculateLayoutInParent(DirtyFlags flags) => AppMain.Current?.SetLayoutDirty();

        /// <summary>The text or value shown on the text screen; null shows only type and id.</summary>
        internal virtual string ScreenValue => null;
    }
}
