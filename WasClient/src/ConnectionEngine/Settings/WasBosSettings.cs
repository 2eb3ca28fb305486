/*
 * Turns a raw token into credentials. The password is the token in base64url form without trailing
 * padding. AuthorizeRest joins "username:password" and base64-encodes the UTF-8 bytes, which is
 * the shape of an HTTP Basic authorization value.
 */
using System;
using System.Text;

namespace WasClient.ConnectionEngine.Settings
{
    public class WasBosSettings
    {
        private static readonly char[] padding = { '=' };
        private readonly byte[] _token;
        
        public bool IsTokenReceived => _token?.Length > 0;

        public string AuthorizeRest()
        {
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(GetUsername() + ":" + GetPassword());
            return Convert.ToBase64String(plainTextBytes);
        }

        public string GetUsername()
        {
            return "_key_bos";
        }
        
        public string GetPassword()
        {
            // A null token throws when _token.Length is read, so check IsTokenReceived before
            // calling this or AuthorizeRest.
            return Convert.ToBase64String(_token, 0, _token.Length).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
        }
        
        public WasBosSettings(byte[] token)
        {
            _token = token;
        }
    }
}
