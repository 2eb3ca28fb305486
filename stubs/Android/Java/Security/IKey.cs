// Stand-in for the Java API: java.security.Key, PublicKey and PrivateKey.
namespace Java.Security
{
    public interface IKey
    {
    }

    public interface IPublicKey : IKey
    {
    }

    public interface IPrivateKey : IKey
    {
    }
}
