/*
 * Turns a biometric authentication type into a one-character code.
 */
using System;

namespace ElteVex.Enums
{
    public static class BiometricAuthenticationTypeExtension
    {
        public static char ToMessage(this BiometricAuthenticationType Type)
        {
            switch (Type)
            {
                case BiometricAuthenticationType.TouchID:
                    return 'T';
                case BiometricAuthenticationType.FaceID:
                    return 'F';
                // None maps to the null character; any value outside the three named ones throws.
                case BiometricAuthenticationType.None:
                    return '\0';
                default:
                    throw new ArgumentException();
            }
        }
    }
}
