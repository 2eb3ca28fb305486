// Stand-in for the Sitana framework's Sitana.Framework.Cs helpers (shared values, singletons,
// the parameterless delegate and a pair), headless.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sitana.Framework.Cs
{
    public delegate void EmptyArgsVoidDelegate();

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

    /// <summary>A bindable text over a StringBuilder: ValueChanged fires when the text changes.</summary>
    public class SharedString
    {
        public event EmptyArgsVoidDelegate ValueChanged;

        private readonly StringBuilder _builder = new StringBuilder();

        public SharedString() { }

        public SharedString(string value) { _builder.Append(value); }

        public static implicit operator SharedString(string value) => new SharedString(value);

        public StringBuilder StringBuilder => _builder;

        public int Length => _builder.Length;

        public char this[int index] => _builder[index];

        public string StringValue
        {
            get { return _builder.ToString(); }
            set { Change(sb => sb.Append(value)); }
        }

        public void Clear() => Change(sb => { });

        public void Copy(StringBuilder source) => Change(sb => sb.Append(source));

        public void Format(Action<StringBuilder> format) => Change(format);

        public void Format(string format, params object[] args) => Change(sb => sb.AppendFormat(format, args));

        public void Format(IFormatProvider provider, string format, params object[] args) => Change(sb => sb.AppendFormat(provider, format, args));

        public void AppendFormat(string format, params object[] args)
        {
            string old = _builder.ToString();
            _builder.AppendFormat(format, args);
            if (_builder.Length != old.Length)
                ValueChanged?.Invoke();
        }

        public override string ToString() => _builder.ToString();

        // Rebuilds the text from scratch and raises ValueChanged only if it differs from before.
        private void Change(Action<StringBuilder> build)
        {
            string old = _builder.ToString();
            _builder.Clear();
            build(_builder);

            if (!_builder.Equals(old.AsSpan()))
                ValueChanged?.Invoke();
        }
    }

    /// <summary>One lazily created instance of T per type, shared by all callers.</summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;
        private static readonly object _lock = new object();

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new T();
                    }
                }
                return _instance;
            }
        }
    }

    public class Pair<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public Pair() { }

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
