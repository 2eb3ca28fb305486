// Stand-in for the Sitana framework's layout value types (Length, Margin, Scale, alignments,
// GlobalVariables), headless. A length is units (scaled by UiUnit.Unit) + a fraction of the
// parent size + pixels; "Auto" marks a size taken from the content.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Core;

namespace Sitana.Framework.Ui
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch, RelativeRevert }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch, Middle = Center }

    public struct Length
    {
        readonly double _units, _percent, _pixels;
        readonly bool _auto;

        public Length(bool auto) : this() { _auto = auto; }
        public Length(double units, double percent) : this(units, percent, 0) { }
        public Length(double units, double percent, double pixels) : this() { _units = units; _percent = percent; _pixels = pixels; }
        public Length(double units, double percent, double pixels, double min, double max) : this(units, percent, pixels) { }

        public static Length Default => new Length(true);
        public static Length Stretch => new Length(0, 1);
        public static Length Zero => new Length(0, 0);

        public bool IsAuto => _auto;
        public double Value => _units;

        public double ComputeDouble() => ComputeDouble(0);
        public double ComputeDouble(int size) => _units * UiUnit.Unit + _percent * size + _pixels;
        public int Compute() => Compute(0);
        public int Compute(int size) => (int)Math.Round(ComputeDouble(size));

        /// <summary>"12" units, "12px", "50%", "Auto", "*" (stretch).</summary>
        public static Length Parse(string s)
        {
            s = s.Trim();
            if (s.Equals("Auto", StringComparison.OrdinalIgnoreCase) || s.Length == 0) return new Length(true);
            if (s == "*" || s.Equals("Stretch", StringComparison.OrdinalIgnoreCase)) return Stretch;
            if (s.EndsWith("%")) return new Length(0, double.Parse(s.TrimEnd('%'), CultureInfo.InvariantCulture) / 100);
            if (s.EndsWith("px")) return new Length(0, 0, double.Parse(s.Substring(0, s.Length - 2), CultureInfo.InvariantCulture));
            return new Length(double.Parse(s.TrimEnd('u'), CultureInfo.InvariantCulture), 0);
        }
    }

    public struct Margin
    {
        public Length _left, _top, _right, _bottom;

        public Margin(int left, int top, int right, int bottom)
        {
            _left = new Length(left, 0); _top = new Length(top, 0); _right = new Length(right, 0); _bottom = new Length(bottom, 0);
        }

        public int Left => _left.Compute();
        public int Top => _top.Compute();
        public int Right => _right.Compute();
        public int Bottom => _bottom.Compute();
        public int Width => Left + Right;
        public int Height => Top + Bottom;

        public Rectangle ComputeRect(Rectangle r) => new Rectangle(r.X + Left, r.Y + Top, r.Width - Width, r.Height - Height);

        public void RepairRect(ref Rectangle r, int width, int height) => r = ComputeRect(r);

        /// <summary>"all", "horizontal,vertical" or "left,top,right,bottom" lengths.</summary>
        public static Margin Parse(string s)
        {
            string[] p = s.Split(',');
            Length a = Length.Parse(p[0]);
            Length b = p.Length > 1 ? Length.Parse(p[1]) : a;
            Margin m = new Margin();
            m._left = a; m._top = b;
            m._right = p.Length > 2 ? Length.Parse(p[2]) : a;
            m._bottom = p.Length > 3 ? Length.Parse(p[3]) : b;
            return m;
        }
    }

    public struct Scale
    {
        readonly float _value;
        readonly bool _byUnit;

        public Scale(float value, bool byUnit) { _value = value; _byUnit = byUnit; }

        public static Scale One => new Scale(1, false);

        public float Value(bool byUnit) => (_byUnit || byUnit) ? _value * (float)UiUnit.Unit : _value;

        public static Scale Parse(string s)
        {
            bool u = s.EndsWith("u");
            return new Scale(float.Parse(s.TrimEnd('u'), CultureInfo.InvariantCulture), u);
        }
    }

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
