// Stand-in for the Java API: java.lang.Class, reflection over the stand-in's .NET types.
using System.Linq;
using System.Reflection;
using Java.Lang.Reflect;

namespace Java.Lang
{
    public class Class : Object
    {
        private readonly System.Type _type;

        internal Class(System.Type type) { _type = type; }

        /// <summary>A field declared by this class itself, of any access; throws if there is none.</summary>
        public Field GetDeclaredField(string name)
        {
            FieldInfo field = _type.GetField(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return field != null ? new Field(field) : throw new Exception("NoSuchFieldException: " + name);
        }

        /// <summary>A public method by its Java name; a Java getter "getX"/"isX" maps to the property X.</summary>
        public Method GetMethod(string name, params Class[] parameterTypes)
        {
            int count = parameterTypes?.Length ?? 0;
            MethodInfo method = _type.GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == count);
            if (method == null && count == 0)
            {
                string property = name.StartsWith("get") ? name.Substring(3) : name.StartsWith("is") ? name.Substring(2) : null;
                method = property == null ? null : _type.GetProperty(property)?.GetGetMethod();
            }
            return method != null ? new Method(method) : throw new Exception("NoSuchMethodException: " + name);
        }
    }
}
