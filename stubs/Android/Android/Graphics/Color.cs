// Stand-in for the Android API: android.graphics.Color (an ARGB value).
namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }

        public int ToArgb { get; }

        public static Color Wheat => new Color(unchecked((int)0xFFF5DEB3));
    }
}
