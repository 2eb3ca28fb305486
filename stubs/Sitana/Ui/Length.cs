// Stand-in for the Sitana framework's layout value types (Length, Margin, Scale, alignments,
// GlobalVariables), headless. A length is units (scaled by UiUnit.Unit) + a fraction of the
// parent size + pixels; "Auto" marks a size taken from the content.
using System;
using System.Globalization;
using Sitana.Framework.Ui.Core;

namespace Sitana.Framework.Ui
{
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
}
