/*
 * A Logon built from fixed test credentials. Its body replaces the shared A fields with its own
 * fixed sequence, adds an encoded text field carrying non-ASCII characters and always sends the
 * password hash in tag 554.
 */
namespace EvroMex.MessagesSend
{
    internal class TestLogonMessage : Logon
    {
        private readonly string _messageEncoded = "ĄĆĘŁÓŃŚŹŻ ąćęłóńśźż ala ma kota";

        public TestLogonMessage()
            : base ("TestUser", "TestPassword")
        {

        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(Fix.EncryptMethod, "0");
            AddFixValue(Fix.HeartBtInt, "10");
			AddFixValue(Fix.ResetSeqNumFlag, "Y");
            AddFixValue(464, "N");
            AddFixValueEncoded(Fix.EncodedText, _messageEncoded);
            AddFixValue(Fix.UserName, User);
            AddFixValue(554, HashData);
            AddFixValue(Fix.DefaultApplVerID, "7");
        }
    }
}
