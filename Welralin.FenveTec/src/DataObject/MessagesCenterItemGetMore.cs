/*
 * A placeholder list item built from null news, with no message data.
 */
namespace Welralin.FenveTec.DataObject
{
    public class MessagesCenterItemGetMore : MessagesCenterItem
    {
        public MessagesCenterItemGetMore()
            : base(null)
        {

        }
    }
}
