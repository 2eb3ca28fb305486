// Stand-in for the Sitana framework's view definition files, headless: a definition is an XML
// element whose name is a class (Sitana's or the app's, by short or full name); the class's static
// Parse(XNode, DefinitionFile) stores its attributes as definition values, and CreateInstance
// builds the object and calls its Init.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Sitana.Framework.Ui.DefinitionFiles
{
    /// <summary>Finds a class named in a definition by full name or by short name, in every loaded assembly.</summary>
    public static class TypeFinder
    {
        static readonly Dictionary<string, Type> _cache = new Dictionary<string, Type>();

        public static Type Find(string name)
        {
            lock (_cache)
            {
                Type type;
                if (_cache.TryGetValue(name, out type)) return type;

                type = Type.GetType(name);
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToList();
                foreach (var a in assemblies)
                    type = type ?? a.GetType(name);

                if (type == null)
                {
                    // Short names: the app's own classes win over the framework's.
                    var found = assemblies.SelectMany(Types).Where(t => t.Name == name && !t.IsNested).ToList();
                    type = found.FirstOrDefault(t => !t.Assembly.GetName().Name.StartsWith("Sitana")) ?? found.FirstOrDefault();
                }
                if (type != null) _cache[name] = type;
                return type;
            }
        }

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
