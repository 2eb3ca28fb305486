/*
 * Event data carrying an IP address as a string, fixed at construction.
 */
namespace ElteVex.EventArguments
{
    public class IPEventArgs : System.EventArgs
    {
        public string IP { get; private set; }

        [System.Diagnostics.DebuggerStepThrough]
        public IPEventArgs(string ip)
        {
            IP = ip;
        }
    }
}
