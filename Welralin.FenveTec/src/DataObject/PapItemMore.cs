using EvroMex;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;

namespace Welralin.FenveTec.DataObject
{
    /// <summary>
    /// This class is to support displaying more PAP item in bottom of grid.
    /// </summary>
    public class PapItemMore : PapItemBase
    {
        // The "more" entry has no attachments.
        protected override AttachmentRequest GetAttachmentsRequest(int bosAttachmentId, int parentId)
        {
            return null;
        }
    }
}
