/*
 * One history record; AddSynchroRecord takes it by ref and may change its DateTime.
 */
using System;

namespace RSQLClient.ReceivedMessagesParams
{
    public struct HYParams
    {
        public DateTime DateTime;
        public int TransactionNumber;
        public double Value;
        public double Volume;
        public double Lop;
    }
}
