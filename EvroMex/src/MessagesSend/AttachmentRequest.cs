/*
 * Builds the U27 request that asks for one attachment, identified by NorsavanId, NorsavanParentId
 * and a type code, and raises AttachmentHandler when the matching attachment reaches OnAttachment.
 * Callers normally get an instance from one of the four static Generate methods, each of which
 * fixes AttachmentTypeValue. RequireRequestId marks the request id as required.
 * CreateFixMessageBody writes that id as tag 923 before the two ids and the type.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    public class AttachmentRequest : Request
    {
        /// <summary>
        /// The numeric values are never sent; CreateFixMessageBody maps each member to its own text
        /// code for tag 10671.
        /// </summary>
        public enum AttachmentType
        {
            News = 0,
            Report = 1,
            MarketComment = 2,
			SessionComment = 3
        }

        private RequestId UserRequestId;
        protected override bool RequireRequestId { get { return true; } }

        public int NorsavanId;
        public int NorsavanParentId;
        public AttachmentType AttachmentTypeValue;

        /// <summary>
        ///  Unikalny identyfikator zlecenia
        /// </summary>
        public override RequestId RequestId { get { return UserRequestId; } protected set { UserRequestId = value; } }

        internal override bool NeedConfirmation { get { return true; } }

        internal override bool CanProcessAfterReconnect { get { return true; } }

        public event EventHandler<AttachmentEventArgs> AttachmentHandler;

        public AttachmentRequest()
            : base("U27")
        {
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId);
            AddFixValue(10667, NorsavanId);
            AddFixValue(10633, NorsavanParentId); 
            var type = string.Empty;

            // Every named member has a code, but a value outside the four, such as an integer 7
            // cast to the enum, reaches the default branch and throws instead of writing an empty
            // type.
            switch (AttachmentTypeValue)
            {
                case AttachmentType.News:
                    type = "N";
                    break;
                case AttachmentType.Report:
                    type = "R";
                    break;
                case AttachmentType.MarketComment:
                    type = "MCM";
                    break;
				case AttachmentType.SessionComment:
                    type = "MSM";
                    break;
                default:
                    throw new InvalidOperationException("Nie obsłużono typu dla enuma AttachmentType");
            }

            AddFixValue(10671, type);
        }

        /// <summary>
        /// Subscribers get no event when the connection drops.
        /// </summary>
        internal override void OnDisconnect()
        {
        }
      
        internal override void OnAttachment(AttachmentRespond attachment)
        {
            // The received attachment is passed on unchanged, with the request itself as sender so
            // one handler can tell several requests apart.
            AttachmentHandler?.Invoke(this, new AttachmentEventArgs(attachment));
        }

        /// <summary>
        /// The Generate methods differ only in the type they set; both int arguments go straight
        /// into tags 10667 and 10633.
        /// </summary>
        public static AttachmentRequest GenerateMarketAttachmentRequest(int norsavanAttachmentId, int parentId)
        {
            return new AttachmentRequest { NorsavanId = norsavanAttachmentId, NorsavanParentId = parentId, AttachmentTypeValue = AttachmentType.MarketComment };
        }

        /// <summary>
        /// Komentarz sesyjny.
        /// </summary>
        public static AttachmentRequest GenerateSessionAttachmentRequest(int norsavanAttachmentId, int parentId)
        {
            return new AttachmentRequest { NorsavanId = norsavanAttachmentId, NorsavanParentId = parentId, AttachmentTypeValue = AttachmentType.SessionComment };
        }

        public static AttachmentRequest GeneratePapNewsAttachmentRequest(int norsavanAttachmentId, int parentId)
        {
            return new AttachmentRequest { NorsavanId = norsavanAttachmentId, NorsavanParentId = parentId, AttachmentTypeValue = AttachmentType.News };
        }
        public static AttachmentRequest GeneratePapReportAttachmentRequest(int norsavanAttachmentId, int parentId)
        {
            return new AttachmentRequest { NorsavanId = norsavanAttachmentId, NorsavanParentId = parentId, AttachmentTypeValue = AttachmentType.Report };
        }

    }
}
