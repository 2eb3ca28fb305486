// Stand-in for the Java API: java.security.cert.Certificate (only its public key).
namespace Java.Security.Cert
{
    public class Certificate : Java.Lang.Object
    {
        internal Certificate(IPublicKey publicKey) { PublicKey = publicKey; }

        public IPublicKey PublicKey { get; }
    }
}
