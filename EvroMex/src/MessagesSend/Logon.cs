/*
 * Builds the normal A login. After the shared session fields it sends tag 464=N and the user name.
 * It then sends either the password hash in tag 554 or, when one is present, the encoded
 * ActiveSessionToken in tag 1402, plus an optional biometric type. The two-argument constructor
 * derives HashData from the password and user, so the plain password is never stored in a field.
 */
using System;
using System.Text;
using ElteVex.Enums;
using Sitana.Framework;

namespace EvroMex.MessagesSend
{
    public class Logon : AuthorizationBase
    {	
        public string User;
        public string HashData;
        public string ActiveSessionToken;
        public BiometricAuthenticationType AuthenticationType;

        /// <summary>
		/// Konstruktor
		/// </summary>
		public Logon()
			: base("A")
        {
        }

        private string HashUserAndPassword(string Password)
        {
            // The hash input is the password followed by the user, encoded with the base's
            // _isoEncoding and run through SHA-1.
            byte[] bytes = Crypto.SHA.ComputeSHA1(_isoEncoding.GetBytes(Password + User));
            // The digest becomes lowercase hex without separators; for example, bytes 0A FF give
            // "0aff", and a 20-byte SHA-1 digest gives 40 characters.
            return BitConverter.ToString(bytes, 0, bytes.Length).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="User"></param>
        /// <param name="Password"></param>
        public Logon(string User, string Password)
			: this()
        {
            this.User = User;
            // With a missing user or password, HashData stays null, which Validate rejects unless
            // a session token is set.
            if(!string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Password))
                HashData = HashUserAndPassword(Password);
        }


        internal override void Validate()
        {
	        if (string.IsNullOrWhiteSpace(User))
	        {
		        throw new ArgumentNullException("User");
	        }

			// Either credential is enough; when the body is built, the token takes priority.
			if (string.IsNullOrWhiteSpace(ActiveSessionToken) && string.IsNullOrWhiteSpace(HashData))
			{
				throw new ArgumentNullException("HashData");
			}
        }

        protected override void CreateFixMessageBody()
        {
	        base.CreateFixMessageBody();
	        AddFixValue(464, "N");
	        AddFixValue(Fix.UserName, User);
	        if (String.IsNullOrWhiteSpace(ActiveSessionToken))
				AddFixValue(554, HashData);
	        else
				AddFixValueEncoded(1402, ActiveSessionToken);

	        // NotSet leaves tag 10032 out.
	        if(AuthenticationType != BiometricAuthenticationType.NotSet)
		        AddFixValue(10032, AuthenticationType.ToMessage());
        }

        internal override void OnDisconnect()
        {
        }
    }
}
