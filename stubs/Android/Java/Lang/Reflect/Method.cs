// Stand-in for the Java API: java.lang.reflect.Method.
using System.Linq;
using System.Reflection;

namespace Java.Lang.Reflect
{
    public class Method : Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method) { _method = method; }

        public Object Invoke(Object obj, params Object[] args)
        {
            object[] values = args?.Select(a => a is JavaValue ? (object)a.ToString() : a).ToArray();
            // Thrown exceptions arrive as TargetInvocationException, unlike Java's
            // InvocationTargetException.
            return JavaValue.Of(_method.Invoke(obj, values?.Length > 0 ? values : null));
        }
    }
}
