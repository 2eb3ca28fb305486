// Stand-in for the Sitana framework's view definition files, headless: a definition is an XML
// element whose name is a class (Sitana's or the app's, by short or full name); the class's static
// Parse(XNode, DefinitionFile) stores its attributes as definition values, and CreateInstance
// builds the object and calls its Init.
using System;
using System.Collections.Generic;
using System.Reflection;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public class DefinitionFile
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Type Class { get; private set; }
        public XNode Node { get; private set; }

        public DefinitionFile(Type type, XNode node) { Class = type; Node = node; }

        public object this[string key]
        {
            get { object v; return _values.TryGetValue(key, out v) ? v : null; }
            set { _values[key] = value; }
        }

        public static DefinitionFile Load(string path) => Sitana.Framework.Content.ContentLoader.Current.Load<DefinitionFile>(path);

        public static DefinitionFile LoadFile(XNode node)
        {
            Type type = TypeFinder.Find(node.Tag);
            if (type == null) throw new Exception(node.NodeError("Unknown definition class: " + node.Tag));

            var file = new DefinitionFile(type, node);
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo parse = t.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, new[] { typeof(XNode), typeof(DefinitionFile) }, null);
                if (parse == null) continue;
                try { parse.Invoke(null, new object[] { node, file }); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                break;
            }
            return file;
        }

        /// <summary>Builds the object and initialises it; null when its Init refuses.</summary>
        public dynamic CreateInstance(object controller, object binding = null)
        {
            object obj = Activator.CreateInstance(Class, true);
            bool ok = true;
            if (obj is UiView view) ok = view.DoInit(controller, binding, this);
            else if (obj is ButtonDrawable drawable) drawable.DoInit(controller as UiController, binding, this);
            else if (obj is TransitionEffect effect) effect.DoInit(controller as UiController, binding, this);
            else if (obj is IDefinitionClass dc) ok = dc.Init(controller as UiController, binding, this);
            return ok ? obj : null;
        }

        internal List<DefinitionFile> Children => this["Children"] as List<DefinitionFile> ?? new List<DefinitionFile>();
    }
}
