// Stand-in for the Java API: java.lang.Object as Xamarin binds it (Java.Lang.Object).
namespace Java.Lang
{
    public class Object
    {
        /// <summary>The runtime class, for reflection by name (getDeclaredField, getMethod).</summary>
        public Class Class => new Class(GetType());
    }
}
