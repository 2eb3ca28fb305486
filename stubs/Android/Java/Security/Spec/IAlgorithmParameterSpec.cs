// Stand-in for the Java API: java.security.spec.AlgorithmParameterSpec.
namespace Java.Security.Spec
{
    public interface IAlgorithmParameterSpec
    {
    }
}
