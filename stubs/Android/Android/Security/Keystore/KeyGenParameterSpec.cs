// Stand-in for the Android API: android.security.keystore.KeyGenParameterSpec and its Builder.
using Java.Security.Spec;

namespace Android.Security.Keystore
{
    public class KeyGenParameterSpec : Java.Lang.Object, IAlgorithmParameterSpec
    {
        private KeyGenParameterSpec() { }

        public string KeystoreAlias { get; private set; }

        public KeyStorePurpose Purposes { get; private set; }

        public string[] BlockModes { get; private set; }

        /// <summary>
        /// Left null when never set; Android's getDigests throws IllegalStateException instead.
        /// </summary>
        public string[] Digests { get; private set; }

        public string[] EncryptionPaddings { get; private set; }

        public string[] SignaturePaddings { get; private set; }

        public bool IsUserAuthenticationRequired { get; private set; }

        public IAlgorithmParameterSpec AlgorithmParameterSpec { get; private set; }

        public class Builder : Java.Lang.Object
        {
            private readonly KeyGenParameterSpec _spec = new KeyGenParameterSpec();

            public Builder(string keystoreAlias, KeyStorePurpose purposes)
            {
                _spec.KeystoreAlias = keystoreAlias;
                _spec.Purposes = purposes;
            }

            public Builder SetBlockModes(params string[] blockModes) { _spec.BlockModes = blockModes; return this; }

            public Builder SetDigests(params string[] digests) { _spec.Digests = digests; return this; }

            public Builder SetEncryptionPaddings(params string[] paddings) { _spec.EncryptionPaddings = paddings; return this; }

            public Builder SetSignaturePaddings(params string[] paddings) { _spec.SignaturePaddings = paddings; return this; }

            public Builder SetUserAuthenticationRequired(bool required) { _spec.IsUserAuthenticationRequired = required; return this; }

            public Builder SetAlgorithmParameterSpec(IAlgorithmParameterSpec spec) { _spec.AlgorithmParameterSpec = spec; return this; }

            /// <summary>
            /// Returns this one spec each call, so later Set calls change it; Android's build makes
            /// a new, fixed spec.
            /// </summary>
            public KeyGenParameterSpec Build() => _spec;
        }
    }
}
