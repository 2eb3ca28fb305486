// Stand-in for the Sitana framework's Sitana.Framework.Cs helpers (shared values, singletons,
// the parameterless delegate and a pair), headless.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sitana.Framework.Cs
{
    /// <summary>A bindable value: ValueChanged fires when a different value is set.</summary>
    public class SharedValue<T>
    {
        public delegate void ValueChangedDelegate(T newValue);

        public event ValueChangedDelegate ValueChanged;

        private T _value;

        public SharedValue() { }

        public SharedValue(T value) { _value = value; }

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                _value = value;
                ValueChanged?.Invoke(value);
            }
        }

        public override string ToString() => _value?.ToString() ?? string.Empty;
    }
}
