// Stand-in for the Sitana framework's definition attribute parser, headless. Attribute syntax:
//   literal            Text="Log in"   Width="40" (units) "40px" "50%" "Auto"   TextColor="#ff8800"
//   ":Key"             a dictionary text (strings) or a ColorsManager colour (colours)
//   "{Member}"         a field/property of the controller ("{A.B}" follows members; SharedValue
//                      steps are unwrapped); "{@Member}" of the binding object, "{@}" the binding
//                      itself; "{!Member}" negates a bool
//   "{Method(args)}"   a controller method ("{@Method(...)}" on the binding). Arguments: 'text',
//                      numbers, true/false, null, $sender (the view), $binding, or $name (a value
//                      the view passes, e.g. $text of an edit box). "{Method()}" on a method
//                      that has parameters fills them by name and type from those values.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public class DefinitionParser
    {
        public static bool EnableCheckMode = false;

        readonly XNode _node;
        readonly Dictionary<string, string> _style;

        public DefinitionParser(XNode node)
        {
            _node = node;
            string style = node.Attribute("Style");
            _style = string.IsNullOrEmpty(style) ? null : Sitana.Framework.Cs.Singleton<StylesManager>.Instance.Get(style);
        }

        public string ValueOrNull(string name)
        {
            string v = _node.Attribute(name);
            if (string.IsNullOrEmpty(v) && _style != null) _style.TryGetValue(name, out v);
            return string.IsNullOrEmpty(v) ? null : v;
        }

        public string Value(string name) => ValueOrNull(name) ?? string.Empty;

        object Parse(string name, Func<string, object> literal)
        {
            string v = ValueOrNull(name);
            if (v == null) return null;
            object binding = ParseBinding(v);
            if (binding != null) return binding;
            try { return literal(v); }
            catch (Exception e) when (!(e is DefinitionException)) { throw new DefinitionException(_node.NodeError(string.Format("Invalid value of {0}: {1}", name, v))); }
        }

        public object ParseString(string name) => Parse(name, s => s);
        public object ParseInt(string name) => Parse(name, s => int.Parse(s, CultureInfo.InvariantCulture));
        public object ParseDouble(string name) => Parse(name, s => double.Parse(s, CultureInfo.InvariantCulture));
        public object ParseBoolean(string name) => Parse(name, s => bool.Parse(s));
        public object ParseLength(string name) => Parse(name, s => Length.Parse(s));
        public object ParseMargin(string name) => Parse(name, s => Margin.Parse(s));
        public object ParseScale(string name) => Parse(name, s => Scale.Parse(s));
        public object ParseColor(string name) => Parse(name, s => s.StartsWith(":") ? (object)s : ParseColorLiteral(s));
        public object ParseEnum<T>(string name) => Parse(name, s => ParseEnumLiteral(typeof(T), s));
        // Resources are loaded when resolved, from the path given.
        public object ParseResource<T>(string name) => Parse(name, s => s);

        public object ParseDelegate(string name)
        {
            string v = ValueOrNull(name);
            if (v == null) return null;
            object binding = ParseBinding(v.StartsWith("{") ? v : "{" + v + "}");
            // "{@}" is the binding itself; another field is read or called, as it is found.
            if (binding is FieldName f) return f.Name.Length == 0 ? binding : new MethodName(f.Name, f.OnBinding, new List<string>());
            return binding;
        }

        internal static object ParseEnumLiteral(Type type, string s)
        {
            long bits = 0;
            foreach (string part in s.Split('|'))
                bits |= Convert.ToInt64(Enum.Parse(type, part.Trim(), true));
            return Enum.ToObject(type, bits);
        }

        internal static Color ParseColorLiteral(string s)
        {
            if (s.StartsWith("#"))
            {
                uint v = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
                return s.Length == 9 ? new Color((int)(v >> 24) & 255, (int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255)
                                     : new Color((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
            }
            var prop = typeof(Color).GetProperty(s, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            if (prop == null) throw new FormatException("Unknown color " + s);
            return (Color)prop.GetValue(null);
        }

        /// <summary>A FieldName or MethodName for "{...}", null for a literal.</summary>
        public static object ParseBinding(string v)
        {
            v = v.Trim();
            if (!v.StartsWith("{") || !v.EndsWith("}")) return null;
            string body = v.Substring(1, v.Length - 2).Trim();

            bool negate = body.StartsWith("!");
            if (negate) body = body.Substring(1).Trim();
            bool onBinding = body.StartsWith("@");
            if (onBinding) body = body.Substring(1).Trim();

            int paren = body.IndexOf('(');
            if (paren < 0) return new FieldName(body, onBinding, negate);

            if (!body.EndsWith(")")) throw new DefinitionException("Bad method binding: " + v);
            string args = body.Substring(paren + 1, body.Length - paren - 2);
            return new MethodName(body.Substring(0, paren).Trim(), onBinding, SplitArgs(args));
        }

        static List<string> SplitArgs(string args)
        {
            var list = new List<string>();
            if (args.Trim().Length == 0) return list;
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= args.Length; i++)
            {
                if (i < args.Length && args[i] == '\'') quoted = !quoted;
                if (i == args.Length || (args[i] == ',' && !quoted))
                {
                    list.Add(args.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            return list;
        }
    }
}
