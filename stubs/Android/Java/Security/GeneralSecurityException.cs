// Stand-in for the Java API: java.security.GeneralSecurityException (bad key, algorithm or data).
namespace Java.Security
{
    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException(string message) : base(message) { }
    }
}
