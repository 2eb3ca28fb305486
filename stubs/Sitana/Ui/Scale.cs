// Stand-in for the Sitana framework's layout value types (Length, Margin, Scale, alignments,
// GlobalVariables), headless. A length is units (scaled by UiUnit.Unit) + a fraction of the
// parent size + pixels; "Auto" marks a size taken from the content.
using System.Globalization;
using Sitana.Framework.Ui.Core;

namespace Sitana.Framework.Ui
{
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
}
