/*
 * Base64-encodes the UTF-8 bytes of a string; a null argument makes Encoding.GetBytes throw
 * ArgumentNullException.
 */
using System;
using System.Text;

namespace AlertsModule.Helpers
{
    public static class CryptHelper
    {
        public static string Base64Encode(string PlainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(PlainText));
        }
    }
}
