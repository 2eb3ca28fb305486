// Stand-in for the Android API: android.content.res.Resources, a table of named resource ids.
// Unknown names give id 0, as on Android.
using System.Collections.Generic;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private readonly Dictionary<int, int> _values = new Dictionary<int, int>();
        private int _nextId;

        private Resources(int firstId) { _nextId = firstId; }

        /// <summary>The framework's resources (package "android").</summary>
        public static Resources System { get; } = new Resources(0x01000001);

        internal static Resources App { get; } = new Resources(0x7f000001);

        /// <summary>Defines (or finds) a resource and gives its id; a colour keeps its ARGB value.</summary>
        public int Define(string package, string type, string name, int value = 0)
        {
            lock (_ids)
            {
                string key = package + ":" + type + "/" + name;
                if (!_ids.TryGetValue(key, out int id))
                    _ids[key] = id = _nextId++;
                _values[id] = value;
                return id;
            }
        }

        /// <summary>The id of a resource, defined on first use without a value (a view id).</summary>
        internal int IdOf(string package, string type, string name) => GetIdentifier(name, type, package) is int id && id != 0 ? id : Define(package, type, name);

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            lock (_ids)
                return _ids.TryGetValue(defPackage + ":" + defType + "/" + name, out int id) ? id : 0;
        }

        public int GetColor(int id)
        {
            lock (_ids)
                return _values.TryGetValue(id, out int value) ? value : throw new Java.Lang.Exception("Resources.NotFoundException: " + id);
        }
    }
}
