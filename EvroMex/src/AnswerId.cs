/*
 * Holds the header and trailer fields of one received FIX message. The caller passes each tag
 * number and its text to Parse, which stores the eight known tags and skips the rest. After all
 * tags are in, Validate checks that the required fields are set and that the version and the
 * sender and target identities match fixed values.
 */
namespace EvroMex
{
    using System;

    public class AnswerId{
        public string FixVersion{
            get;
            private set;
        }
        public string MessageSequenceNumber{
            get;
            private set;
        }
        public string MessageType{
            get;
            private set;
        }
        public string PosDupFlag{
            get;
            private set;
        }
        public string SenderId{
            get;
            private set;
        }
        public DateTime SendingTime{
            get;
            private set;
        }
        public string TargetId{
            get;
            private set;
        }
        public int CheckSum{
            get;
            private set;
        }

        public bool Validate()
        {
            if (string.IsNullOrWhiteSpace(MessageType) || string.IsNullOrWhiteSpace(SenderId) || string.IsNullOrWhiteSpace(TargetId))
                return false;

            // The comparison is exact and case-sensitive, and a version that was never parsed
            // stays null, so it fails here.
            if (this.FixVersion != "FIXT.1.1")
                return false;

            if (this.SenderId != "MB")
                return false;

            if (this.TargetId != "MBC")
                return false;

            // A possible-duplicate flag of "Y" (in any letter case) is accepted only on message
            // type "8"; an empty flag or any other value passes.
            if (!string.IsNullOrWhiteSpace(this.PosDupFlag) && this.PosDupFlag.Equals("Y", StringComparison.CurrentCultureIgnoreCase) && this.MessageType != "8")
                return false;

            return true;
        }

        internal bool Parse(int code, string value)
        {
            switch (code)
			{
			case 8:
				this.FixVersion = value;
                return true;
			case 10:
                // int.Parse throws on text that is not a number instead of returning false.
                this.CheckSum = int.Parse(value);
                return true;
			case 34:
				this.MessageSequenceNumber = value;
                return true;
			case 35:
				this.MessageType = value;
                return true;
			case 43:
				this.PosDupFlag = value;
                return true;
			case 49:
				this.SenderId = value;
                return true;
			case 52:
                this.SendingTime = FixValueParser.ParseUtcDateTime(value);
                return true;
			case 56:
				this.TargetId = value;
                return true;
            }
            // Returning false tells the caller that the tag was not stored here.
            return false;
        }
    }


}
