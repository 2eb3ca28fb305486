/*
 * Holds an attachment's name and id, filled one field at a time from a parsed message.
 */
namespace EvroMex.MessagesReceived
{
    public class Attachment
    {
        public int NorsavanId { get; private set; }

        public string AttachmentsName { get; private set; }

        internal Attachment(int norsavanId)
        {
            this.NorsavanId = norsavanId;
        }

        /// <summary>
        /// Returns true only for the two codes handled here, false otherwise; int.Parse throws on a
        /// non-numeric id, and code 10667 replaces the constructor's id.
        /// </summary>
        internal bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 10645:
                    this.AttachmentsName = value;
                    return true;
                case 10667:
                    this.NorsavanId = int.Parse(value);
                    return true;
                default:
                    return false;
            }
        }
    }
}
