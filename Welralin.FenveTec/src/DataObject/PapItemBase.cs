/*
 * Common base for PAP list entries; it adds nothing to LinkResolveProcessor.
 */
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;

namespace Welralin.FenveTec.DataObject
{
    public abstract class PapItemBase: LinkResolveProcessor
    {
    }
}
