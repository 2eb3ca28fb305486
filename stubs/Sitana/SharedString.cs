// Stand-in for the Sitana framework's Sitana.Framework.Cs helpers (shared values, singletons,
// the parameterless delegate and a pair), headless.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sitana.Framework.Cs
{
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
}
