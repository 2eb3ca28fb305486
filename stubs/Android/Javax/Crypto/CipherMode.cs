// Stand-in for the Java API: the javax.crypto.Cipher operation modes.
namespace Javax.Crypto
{
    public enum CipherMode
    {
        EncryptMode = 1,
        DecryptMode = 2,
    }
}
