/*
 * Controls showing charts, details and lists, subscriptions by isin, and connection setup from a
 * token byte array.
 */
namespace ElteVex
{
    public interface INomController
    {
        bool IsReady { get; }

        bool ShowChart(string isin);
        bool ShowDetails(string isin);
        bool ShowList();

        bool Subscribe(string isin);
        bool Unsubscribe(string isin);
        bool InitConnection(byte[] token);

        void SaveList();
    }
}
