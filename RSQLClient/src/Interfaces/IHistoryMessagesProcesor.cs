/*
 * Contract for history data that arrives as byte buffers with separate sizes, plus text messages.
 */
namespace RSQLClient.Interfaces
{
    internal interface IHistoryMessagesProcesor
    {
        void ProcessHistoryBeginEnd(byte[] data, int dataSize);

        void ProcessHistoryBody(byte[] data, int dataSize);

        void ProcessMessageCompleted();

        void OnMessageOP(string message);
    }
}
