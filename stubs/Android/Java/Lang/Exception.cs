// Stand-in for the Java API: java.lang.Exception (a .NET exception, as in Xamarin).
namespace Java.Lang
{
    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
    }
}
