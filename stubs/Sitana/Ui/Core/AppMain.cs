// Stand-in for the Sitana framework's application core (AppMain, UiUnit, StylesManager),
// headless. AppMain is the phone for a host: a fixed screen size (a placeholder GraphicsDevice
// that only knows its viewport), the main view loaded from a definition, a loop method the host
// calls every frame, taps/typing/back by view id, and the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Misc;
using Sitana.Framework.UI.Android;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;

namespace Sitana.Framework.Ui.Core
{
    public class AppMain
    {
        readonly List<UiController> _controllers = new List<UiController>();
        IFocusable _focused;
        bool _layoutDirty = true;
        bool _started;
        string _viewToLoad;

        public static AppMain Current { get; private set; }

        // The game is activated when its activity resumes and deactivated when it pauses.
        static AppMain()
        {
            AndroidGameActivity.Resumed += (sender, e) => Current?.Activate();
            AndroidGameActivity.Paused += (sender, e) => Current?.Deactivate();
        }

        public AppMain(int width = 1080, int height = 1920)
        {
            Current = this;
            GraphicsDevice = HeadlessGraphics.CreateDevice(width, height);
            ScreenSize = new Point(width, height);
        }

        public Point ScreenSize { get; private set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public GameServiceContainer Services { get; } = new GameServiceContainer();
        public AdvancedDrawBatch DrawBatch { get; } = new AdvancedDrawBatch();
        public TimeSpan InactiveSleepTime { get; set; }
        public int RedrawFrequency { get; set; }
        public bool IsActive { get; private set; }
        public bool IsClosed { get; private set; }
        public UiView MainView { get; private set; }

        /// <summary>The screen text of a view that the host describes itself (a drawn chart), null for the others.</summary>
        public static Func<UiView, string> ScreenValueOf { get; set; }

        public event EmptyArgsVoidDelegate AppActivated;
        public event EmptyArgsVoidDelegate AppDeactivated;

        public static void Redraw(UiView view) { }
        public static void Redraw(bool all) { }
        public static void RedrawNextFrame() { }

        public void SetScreenSize(int width, int height)
        {
            ScreenSize = new Point(width, height);
            HeadlessGraphics.SetViewport(GraphicsDevice, width, height);
            SetLayoutDirty();
        }

        public void Activate()
        {
            if (IsActive) return;
            IsActive = true;
            AppActivated?.Invoke();
        }

        public void Deactivate()
        {
            if (!IsActive) return;
            IsActive = false;
            AppDeactivated?.Invoke();
        }

        public void CloseApp() => IsClosed = true;

        public void SetFocus(IFocusable focusable) => _focused = focusable;

        public void ReleaseFocus(IFocusable focusable) { if (_focused == focusable) _focused = null; }

        /// <summary>Loads the definition as the main view. Before the views are made it calls the
        /// static method named by the root element's OnLoadContent="Type.Method" attribute, else the
        /// root controller's public static OnLoadContent(AppMain), if either exists.</summary>
        public void LoadView(string path)
        {
            // As a game loads its content on its first frame, after its activity has resumed (and
            // the game was activated), a view asked for before then is made on the first Update.
            if (!_started)
            {
                _viewToLoad = path;
                return;
            }
            DefinitionFile definition = ContentLoader.Current.Load<DefinitionFile>(path);
            MethodInfo hook = FindLoadContentHook(definition);
            if (hook != null)
            {
                try { hook.Invoke(null, hook.GetParameters().Length == 1 ? new object[] { this } : new object[0]); }
                catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            }

            if (MainView != null) MainView.DoDetach();
            MainView = (UiView)definition.CreateInstance(null, null);
            MainView.Bounds = new Rectangle(0, 0, ScreenSize.X, ScreenSize.Y);
            MainView.DoAttach();
            SetLayoutDirty();
        }

        static MethodInfo FindLoadContentHook(DefinitionFile definition)
        {
            string named = definition.Node?.Attribute("OnLoadContent");
            if (!string.IsNullOrEmpty(named))
            {
                int dot = named.LastIndexOf('.');
                Type type = dot > 0 ? TypeFinder.Find(named.Substring(0, dot)) : null;
                return type?.GetMethod(named.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                    ?? throw new DefinitionException("OnLoadContent: no static method " + named);
            }
            return (definition["Controller"] as Type)?.GetMethod("OnLoadContent", BindingFlags.Public | BindingFlags.Static, null, new[] { typeof(AppMain) }, null);
        }

        /// <summary>One frame: runs the queued UI tasks, then Update of the views and of the attached controllers, then layout.</summary>
        public void Update(float time)
        {
            if (!_started)
            {
                _started = true;
                if (_viewToLoad != null) LoadView(_viewToLoad);
            }
            UiTask.Process();
            MainView?.ViewUpdate(time);
            UiController[] controllers;
            lock (_controllers) controllers = _controllers.ToArray();
            foreach (UiController controller in controllers)
                if (controller.IsAttached) controller.DoUpdate(time);
            if (_layoutDirty && MainView != null)
            {
                _layoutDirty = false;
                MainView.Bounds = new Rectangle(0, 0, ScreenSize.X, ScreenSize.Y);
                (MainView as UiContainer)?.RecalcLayout();
            }
        }

        internal void AddController(UiController controller) { lock (_controllers) _controllers.Add(controller); }
        internal void RemoveController(UiController controller) { lock (_controllers) _controllers.Remove(controller); }
        internal void SetLayoutDirty() => _layoutDirty = true;

        static readonly HashSet<Type> _layoutErrors = new HashSet<Type>();

        /// <summary>Layout is approximate headless; a view whose own sizing fails keeps its old bounds.</summary>
        internal static void LayoutError(UiView view, Exception e)
        {
            lock (_layoutErrors)
                if (_layoutErrors.Add(view.GetType())) Console.Error.WriteLine("layout of {0} failed: {1}", view.GetType().Name, e.Message);
        }

        // ---- Host input ----

        /// <summary>Taps the displayed view with this id: a button runs its Click (false when
        /// disabled), an edit box takes the focus, any other view gets a Tap gesture.</summary>
        public bool Tap(string id)
        {
            UiView view = FindDisplayed(id);
            if (view == null) return false;
            // A touch outside the focused edit box takes its focus (as the closing keyboard does).
            if (!(view is UiEditBoxBase)) UiEditBoxBase.CurrentlyFocused?.Unfocus();
            if (view is UiButton button) return button.Tap();
            Rectangle r = view.ScreenBounds;
            view.DoGesture(new Gesture(GestureType.Tap, new Vector2(r.Center.X, r.Center.Y)));
            return true;
        }

        /// <summary>Holds (long-presses) the displayed button with this id: it runs its Hold.</summary>
        public bool Hold(string id) => FindDisplayed(id) is UiButton button && button.Hold();

        /// <summary>Fingers on the displayed view with this id, each moving across it from one x to
        /// another (fractions of its width on the screen, at half its height), as the touch pad
        /// reports them: all touch down (a drag begins), a frame, each moves (a horizontal and a free
        /// drag), a frame, the drags complete and all lift. One finger pans or swipes, two pinch.</summary>
        public bool Fingers(string id, params (float From, float To)[] fingers)
        {
            UiView view = FindDisplayed(id);
            if (view == null) return false;
            Rectangle r = OnScreen(view);
            Vector2 At(float x) => new Vector2(r.X + x * r.Width, r.Center.Y);
            foreach (GestureType type in new[] { GestureType.TouchDown, GestureType.REGULAR_TOUCH, GestureType.DragBegin })
                for (int i = 0; i < fingers.Length; i++)
                    view.DoGesture(new Gesture(type, At(fingers[i].From)) { TouchId = i + 1 });
            Update(0);
            for (int i = 0; i < fingers.Length; i++)
            {
                var move = new Gesture(GestureType.Move, At(fingers[i].To)) { TouchId = i + 1, Origin = At(fingers[i].From) };
                move.Offset = move.Position - move.Origin;
                view.DoGesture(move);
                foreach (GestureType type in new[] { GestureType.HorizontalDrag, GestureType.FreeDrag })
                    view.DoGesture(new Gesture(type, move.Position) { TouchId = i + 1, Origin = move.Origin, Offset = move.Offset });
            }
            Update(0);
            foreach (GestureType type in new[] { GestureType.DragComplete, GestureType.TouchUp })
                for (int i = 0; i < fingers.Length; i++)
                    view.DoGesture(new Gesture(type, At(fingers[i].To)) { TouchId = i + 1 });
            return true;
        }

        /// <summary>Taps the displayed view with this id twice in quick succession: the first tap,
        /// then a DoubleTap gesture on the part of it that is on the screen.</summary>
        public bool DoubleTap(string id)
        {
            if (!Tap(id) || !(FindDisplayed(id) is UiView view)) return false;
            view.DoGesture(new Gesture(GestureType.DoubleTap, OnScreen(view).Center.ToVector2()));
            return true;
        }

        /// <summary>The part of the view on the screen, the one a finger reaches (a toast slid
        /// aside shows only its edge); all of it when none is.</summary>
        Rectangle OnScreen(UiView view)
        {
            Rectangle r = Rectangle.Intersect(view.ScreenBounds, new Rectangle(Point.Zero, ScreenSize));
            return r.IsEmpty ? view.ScreenBounds : r;
        }

        /// <summary>Types text into the displayed edit box with this id (it replaces the text).</summary>
        public bool Type(string id, string text)
        {
            if (!(FindDisplayed(id) is UiEditBox edit) || !edit.Enabled) return false;
            edit.Type(text);
            return true;
        }

        /// <summary>The back key: the registered IBackables (open navigation pages, popups, the main controller), newest first.</summary>
        public bool Back() => ExtendedKeyboardManager.Instance.OnBackPressed();

        /// <summary>The displayed view with this id, the last one when several share it; "Id#2" names
        /// the second of them in screen order (as the screen prints them).</summary>
        public UiView FindDisplayed(string id)
        {
            int hash = id.LastIndexOf('#');
            if (hash > 0 && int.TryParse(id.Substring(hash + 1), out int n))
                return DisplayedViews().Where(v => v.Id == id.Substring(0, hash)).ElementAtOrDefault(n - 1);
            return DisplayedViews().LastOrDefault(v => v.Id == id);
        }

        IEnumerable<UiView> DisplayedViews()
        {
            var result = new List<UiView>();
            Collect(MainView, result);
            return result;
        }

        static void Collect(UiView view, List<UiView> into)
        {
            if (view == null || !view.Visible || (view is UiPage page && page.Closing)) return;
            into.Add(view);
            foreach (UiView child in ShownChildren(view)) Collect(child, into);
        }

        static IEnumerable<UiView> ShownChildren(UiView view)
        {
            if (view is UiContentSlider slider) return slider.SelectedChild != null ? new[] { slider.SelectedChild } : new UiView[0];
            return view.ChildViews.ToArray();
        }

        // ---- Screen ----

        /// <summary>The displayed views, one a line, indented by depth: type, #id and text or value.
        /// Framework containers without an id are left out (their children move up). Views that
        /// share an id end with their name in screen order, the one a command takes: (Id#1), (Id#2), ...</summary>
        public string ScreenText()
        {
            var sb = new StringBuilder();
            var shared = DisplayedViews().Where(v => v.Id != null).GroupBy(v => v.Id).Where(g => g.Count() > 1).ToDictionary(g => g.Key, g => 0);
            Write(sb, MainView, 0, shared);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, UiView view, int depth, Dictionary<string, int> shared)
        {
            if (view == null || !view.Visible || (view is UiPage page && page.Closing)) return;
            string value = view.ScreenValue ?? ScreenValueOf?.Invoke(view) ?? ValueOf(view);
            bool plain = view.Id == null && value == null && view is UiContainer && view.GetType().Assembly == typeof(UiView).Assembly;
            if (!plain)
            {
                sb.Append(' ', depth * 2).Append(view.GetType().Name);
                if (view.Id != null) sb.Append(" #").Append(view.Id);
                if (!string.IsNullOrEmpty(value)) sb.Append(": ").Append(value.Replace("\r", "").Replace("\n", "\\n"));
                if (view.Id != null && shared.ContainsKey(view.Id)) sb.Append(" (").Append(view.Id).Append('#').Append(++shared[view.Id]).Append(')');
                sb.AppendLine();
                depth++;
            }
            foreach (UiView child in ShownChildren(view)) Write(sb, child, depth, shared);
        }

        static readonly string[] _valueMembers = { "Text", "_text", "Title", "_title", "Value", "_value" };

        /// <summary>The text of an app's own view: its first text-like member.</summary>
        static string ValueOf(UiView view)
        {
            if (view.GetType().Assembly == typeof(UiView).Assembly) return null;
            foreach (string name in _valueMembers)
            {
                for (Type t = view.GetType(); t != null && t != typeof(UiView); t = t.BaseType)
                {
                    MemberInfo member = t.GetMember(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault();
                    object raw = member is FieldInfo f ? f.GetValue(view) : member is PropertyInfo p && p.GetIndexParameters().Length == 0 ? p.GetValue(view) : null;
                    object value = DefinitionResolver.Unwrap(raw);
                    if (value is IConvertible) return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // One with no text member (a row of values): its bound texts, in order.
            var texts = view.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Where(f => f.FieldType == typeof(SharedString))
                .Select(f => (f.GetValue(view) as SharedString)?.StringValue).Where(t => !string.IsNullOrEmpty(t)).ToList();
            return texts.Count > 0 ? string.Join(" | ", texts) : null;
        }
    }
}
