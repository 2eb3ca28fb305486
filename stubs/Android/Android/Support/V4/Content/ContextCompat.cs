// Stand-in for the Android support library: android.support.v4.content.ContextCompat.
using Android.Content;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>The ARGB value of a colour resource; throws if the id is not a defined resource.</summary>
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }
}
