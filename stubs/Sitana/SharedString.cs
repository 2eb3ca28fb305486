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
            get { lock (_builder) return _builder.ToString(); }
            set { Change(sb => sb.Append(value)); }
        }

        public void Clear() => Change(sb => { });

        public void Copy(StringBuilder source) => Change(sb => sb.Append(source));

        public void Format(Action<StringBuilder> format) => Change(format);

        public void Format(string format, params object[] args) => Change(sb => sb.AppendFormat(format, args));

        public void Format(IFormatProvider provider, string format, params object[] args) => Change(sb => sb.AppendFormat(provider, format, args));

        public void AppendFormat(string format, params object[] args)
        {
            bool changed;
            lock (_builder)
            {
                int old = _builder.Length;
                _builder.AppendFormat(format, args);
                changed = _builder.Length != old;
            }
            if (changed)
                ValueChanged?.Invoke();
        }

        public override string ToString() => StringValue;

        // Builds the new text aside, then replaces the old one in one step (threads may set a text
        // at once), and raises ValueChanged only if it differs from before.
        private void Change(Action<StringBuilder> build)
        {
            var text = new StringBuilder();
            build(text);
            bool changed;
            lock (_builder)
            {
                changed = !_builder.Equals(text);
                if (changed)
                    _builder.Clear().Append(text);
            }

            if (changed)
                ValueChanged?.Invoke();
        }
    }
}
