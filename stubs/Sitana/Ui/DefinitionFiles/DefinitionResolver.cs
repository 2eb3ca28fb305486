// Stand-in for the Sitana framework's definition value resolver, headless: turns a definition
// value (a literal, a FieldName or a MethodName, see DefinitionParser) into the value a view
// needs, reading the controller or the binding object by reflection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    public static class DefinitionResolver
    {
        const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object controller, object binding, object definition) => Get(controller, binding, definition, default(T));

        public static T Get<T>(object controller, object binding, object definition, T defaultValue)
        {
            if (definition == null) return defaultValue;
            object value = Resolve(controller, binding, definition);
            // A ":Key" literal of the definition is a dictionary text where text is wanted.
            if (definition is string key && key.StartsWith(":") && (typeof(T) == typeof(string) || typeof(T) == typeof(object)))
                value = AppDictionary.Instance[key];
            object converted;
            if (!TryConvert(value, typeof(T), out converted)) return defaultValue;
            if (definition is FieldName f && f.Negate && converted is bool b) converted = !b;
            return (T)converted;
        }

        public static SharedValue<T> GetShared<T>(object controller, object binding, object definition) => GetShared(controller, binding, definition, default(T));

        public static SharedValue<T> GetShared<T>(object controller, object binding, object definition, T defaultValue)
        {
            if (definition is FieldName field && Resolve(controller, binding, definition) is SharedValue<T> shared)
            {
                if (!field.Negate) return shared;
                // "{!Flag}": a one-way mirror holding the negated value.
                var mirror = new SharedValue<T>((T)(object)!(bool)(object)shared.Value);
                shared.ValueChanged += v => mirror.Value = (T)(object)!(bool)(object)v;
                return mirror;
            }
            return new SharedValue<T>(Get(controller, binding, definition, defaultValue));
        }

        public static SharedString GetSharedString(object controller, object binding, object definition)
        {
            if (definition == null) return null;
            object value = Resolve(controller, binding, definition);
            if (value is SharedString shared) return shared;
            return new SharedString(Get<string>(controller, binding, definition) ?? string.Empty);
        }

        public static string GetString(object controller, object binding, object definition) => Get<string>(controller, binding, definition);

        public static ColorWrapper GetColorWrapper(object controller, object binding, object definition) => Get<ColorWrapper>(controller, binding, definition);

        public static Color? GetColor(object controller, object binding, object definition) => GetColorWrapper(controller, binding, definition)?.Value;

        public static object GetValueFromMethodOrField(object controller, object binding, object definition) => Resolve(controller, binding, definition);

        /// <summary>The raw value: a member's value (SharedValue objects are kept), a method's result, or the literal.</summary>
        public static object Resolve(object controller, object binding, object definition, UiView sender = null, IEnumerable<InvokeParam> args = null)
        {
            if (definition is FieldName field)
            {
                if (field.OnBinding) return field.Name.Length == 0 ? binding : ReadPath(binding, field.Name);
                object value;
                if (TryReadPath(controller, field.Name, out value)) return value;
                return TryReadPath(binding, field.Name, out value) ? value : null;
            }
            if (definition is MethodName method)
                return Invoke(method, method.OnBinding ? binding : controller, controller, binding, sender, args);
            return definition;
        }

        static object ReadPath(object target, string path)
        {
            object value;
            TryReadPath(target, path, out value);
            return value;
        }

        static bool TryReadPath(object target, string path, out object value)
        {
            value = target;
            string[] parts = path.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (value == null) return false;
                if (i > 0) value = Unwrap(value);
                // "Name[2]": an element of an array or list member.
                int bracket = parts[i].IndexOf('[');
                if (value == null || !TryReadMember(value, bracket < 0 ? parts[i] : parts[i].Substring(0, bracket), out value)) return false;
                if (bracket > 0) value = (value as System.Collections.IList)?[int.Parse(parts[i].Substring(bracket + 1).TrimEnd(']'))];
            }
            return true;
        }

        static bool TryReadMember(object target, string name, out object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, AnyMember | BindingFlags.DeclaredOnly);
                if (field != null) { value = field.GetValue(field.IsStatic ? null : target); return true; }
                PropertyInfo prop = t.GetProperties(AnyMember | BindingFlags.DeclaredOnly).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                if (prop != null && prop.GetMethod != null)
                {
                    try { value = prop.GetValue(prop.GetMethod.IsStatic ? null : target); }
                    catch (TargetInvocationException e) { throw e.InnerException; }
                    return true;
                }
            }
            value = null;
            return false;
        }

        /// <summary>The Value of a SharedValue, the text of a SharedString, else the object.</summary>
        internal static object Unwrap(object value)
        {
            if (value is SharedString s) return s.StringValue;
            for (Type t = value?.GetType(); t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(SharedValue<>))
                    return t.GetProperty("Value").GetValue(value);
            return value;
        }

        /// <summary>Calls a bound method. Arguments come from the binding's list, else by name and type from the call's values.</summary>
        public static object Invoke(MethodName method, object target, object controller, object binding, UiView sender, IEnumerable<InvokeParam> args)
        {
            if (target == null) throw new InvalidOperationException("No target for method " + method);
            var values = (args ?? Enumerable.Empty<InvokeParam>()).ToList();
            var candidates = new List<MethodInfo>();
            for (Type t = target.GetType(); t != null; t = t.BaseType)
                candidates.AddRange(t.GetMethods(AnyMember | BindingFlags.DeclaredOnly).Where(m => m.Name == method.Name && !m.IsGenericMethod));
            // A value given where a delegate may stand ("{@Value}", "{@ValueBuy[1]}" of a value label) is the member's value.
            if (candidates.Count == 0 && method.Args.Count == 0 && TryReadPath(target, method.Name, out object member)) return member;
            if (candidates.Count == 0) throw new MissingMethodException(target.GetType().FullName, method.Name);

            MethodInfo info = candidates.FirstOrDefault(m => m.GetParameters().Length == method.Args.Count)
                ?? (method.Args.Count == 0 ? candidates.OrderBy(m => m.GetParameters().Length).First() : null);
            if (info == null) throw new MissingMethodException(target.GetType().FullName, method.Name + " with " + method.Args.Count + " arguments");

            ParameterInfo[] pars = info.GetParameters();
            var callArgs = new object[pars.Length];
            for (int i = 0; i < pars.Length; i++)
            {
                object raw = method.Args.Count > 0 ? ArgValue(method.Args[i], controller, binding, sender, values)
                                                   : AutoArg(pars[i], binding, sender, values);
                object converted;
                callArgs[i] = TryConvert(raw, pars[i].ParameterType, out converted) ? converted
                            : pars[i].HasDefaultValue ? pars[i].DefaultValue
                            : pars[i].ParameterType.IsValueType ? Activator.CreateInstance(pars[i].ParameterType) : null;
            }
            try { return info.Invoke(info.IsStatic ? null : target, callArgs); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        static object ArgValue(string arg, object controller, object binding, UiView sender, List<InvokeParam> values)
        {
            if (arg == "$sender" || arg == "$view") return sender;
            if (arg == "$binding") return binding;
            if (arg.StartsWith("$")) return values.LastOrDefault(p => p.Name == arg.Substring(1))?.Value;
            if (arg.StartsWith("'") && arg.EndsWith("'") && arg.Length >= 2) return arg.Substring(1, arg.Length - 2);
            if (arg == "null") return null;
            object bound = DefinitionParser.ParseBinding(arg);
            if (bound != null) return Resolve(controller, binding, bound, sender, values);
            return arg;
        }

        static object AutoArg(ParameterInfo par, object binding, UiView sender, List<InvokeParam> values)
        {
            InvokeParam named = values.LastOrDefault(p => string.Equals(p.Name, par.Name, StringComparison.OrdinalIgnoreCase));
            if (named != null) return named.Value;
            Type type = par.ParameterType;
            if (sender != null && type.IsInstanceOfType(sender) && type != typeof(object)) return sender;
            if (binding != null && type.IsInstanceOfType(binding)) return binding;
            InvokeParam typed = values.LastOrDefault(p => p.Value != null && type.IsInstanceOfType(p.Value));
            if (typed != null) return typed.Value;
            return type == typeof(object) ? (binding ?? sender) : null;
        }

        /// <summary>Converts a resolved value to the type a view asks for.</summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null) return false;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsInstanceOfType(value)) { result = value; return true; }

            object inner = Unwrap(value);
            if (!ReferenceEquals(inner, value)) return TryConvert(inner, type, out result);

            if (value is ColorWrapper wrapper) return TryConvert(wrapper.Value, type, out result);
            if (value is Color color && type == typeof(ColorWrapper)) { result = new ColorWrapper(color); return true; }

            if (value is string s)
            {
                if (type == typeof(SharedString)) { result = new SharedString(s); return true; }
                if (type == typeof(ColorWrapper)) { result = s.StartsWith(":") ? ColorsManager.Instance[s] : new ColorWrapper(DefinitionParser.ParseColorLiteral(s)); return true; }
                if (type == typeof(Color)) { result = s.StartsWith(":") ? ColorsManager.Instance[s].Value : DefinitionParser.ParseColorLiteral(s); return true; }
                if (type == typeof(Length)) { result = Length.Parse(s); return true; }
                if (type == typeof(Margin)) { result = Margin.Parse(s); return true; }
                if (type == typeof(Scale)) { result = Scale.Parse(s); return true; }
                if (type.IsEnum) { result = DefinitionParser.ParseEnumLiteral(type, s); return true; }
                if (type == typeof(Texture2D) || type == typeof(NinePatchImage) || type == typeof(DefinitionFile))
                {
                    result = typeof(Sitana.Framework.Content.ContentLoader).GetMethod("Load").MakeGenericMethod(type).Invoke(Sitana.Framework.Content.ContentLoader.Current, new object[] { s });
                    return true;
                }
            }
            if (type == typeof(string)) { result = Convert.ToString(value, CultureInfo.InvariantCulture); return true; }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
            {
                try
                {
                    result = type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { }
            }
            return false;
        }
    }
}
