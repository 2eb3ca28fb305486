// Stand-in for the Java API: java.lang.CharSequence.
namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    /// <summary>A .NET value handed to the code as a Java object (a string is a CharSequence).</summary>
    internal sealed class JavaValue : Object, ICharSequence
    {
        private readonly object _value;

        public JavaValue(object value) { _value = value; }

        public static Object Of(object value) => value as Object ?? (value == null ? null : new JavaValue(value));

        public override string ToString() => _value.ToString();
    }
}
