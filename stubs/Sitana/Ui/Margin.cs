// Stand-in for the Sitana framework's layout value types (Length, Margin, Scale, alignments,
// GlobalVariables), headless. A length is units (scaled by UiUnit.Unit) + a fraction of the
// parent size + pixels; "Auto" marks a size taken from the content.
using Microsoft.Xna.Framework;

namespace Sitana.Framework.Ui
{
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
}
