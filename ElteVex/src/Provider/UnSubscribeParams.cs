/*
 * Pairs a receiver and a symbol for unsubscribing; AllDataWereSet requires both to be non-null.
 */
using ElteVex.Interfaces;

namespace ElteVex.Provider
{
    public class UnSubscribeParams
    {
        public IDataReceiver DataReceiver { get; set; }
        public Symbol Symbol { get; set; }

        public bool AllDataWereSet => (DataReceiver != null) && (Symbol != null);
    }
}
