// Stand-in for the Java API: java.security.spec.ECGenParameterSpec (a named curve).
namespace Java.Security.Spec
{
    public class ECGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        public ECGenParameterSpec(string stdName) { Name = stdName; }

        public string Name { get; }
    }
}
