/*
 * Applies an offers-line message to an OffersLines container, creating the container's line
 * storage on first use.
 */
using ElteVex.Containers;
using RSQLClient.Receivers;
using RSQLClient.ReceivedMessagesParams;

namespace RSQLClient.Containers
{
    public static class OffersParser
    {
        internal static void SetDataOF(this ref OffersLines lines, ref OFParams paramsOF)
        {
            // The first message creates the line storage with InitializeOffersLine(0) so that
            // InsertLine has something to write into. Later messages reuse it.
            if (lines.OffersLine == null)
            {
                lines.InitializeOffersLine(0);
            }

            lines.InsertLine(paramsOF.Line, paramsOF.OffersLine);
        }
    }
}
