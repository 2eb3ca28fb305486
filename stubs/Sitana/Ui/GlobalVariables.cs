// Stand-in for the Sitana framework's layout value types (Length, Margin, Scale, alignments,
// GlobalVariables), headless. A length is units (scaled by UiUnit.Unit) + a fraction of the
// parent size + pixels; "Auto" marks a size taken from the content.
using System.Collections.Generic;

namespace Sitana.Framework.Ui
{
    /// <summary>Named values set by the app's code (layout flags, toolbar sizes).</summary>
    public class GlobalVariables
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void SetValue<T>(string name, T value) { lock (_values) _values[name] = value; }

        public T Get<T>(string name)
        {
            lock (_values)
                return _values.TryGetValue(name, out object v) && v is T t ? t : default(T);
        }

        public bool TryGet(string name, out object value) { lock (_values) return _values.TryGetValue(name, out value); }
    }
}
