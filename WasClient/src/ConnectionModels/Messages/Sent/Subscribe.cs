using System.Collections.Generic;

namespace WasClient.ConnectionModels.Messages.Sent
{
    /// <summary>
    /// Wiadomość do serwera aby zsubskrybować źródła wybrane przez użytkownika
    /// </summary>
    internal class Subscribe : BaseWasMessage
    {
        /// <summary>
        /// Request ID
        /// </summary>
        public string reqId;

        /// <summary>
        /// Przesyłana widomość w formacie:
        /// 
        /// {
        ///	the_market:{
        ///	   a1:[true, true, true, true, ['ALL'], ['ALL']],
        ///	   b1:[true, true, true, true, ['ALL'], ['ALL']],
        ///	   c1:[true, true, true, true, ['ALL'], ['ALL']]
        ///}
        ///	several_markets:{
        ///	   d1:[true, true, false, true, null, [3, 8, 4]],
        ///	   e1:[true, false, false, true, ['ALL'], false],
        ///	   f1:[true, true, true, true, [2, 3], null]
        ///	},
        ///	statistic:{count:1}
        ///}
        ///
        ///			gdzie:     true - element subskrybowany (w przypadku 'offers' i 'trades' to flaga, czy chcemy oferty/transakcje, czy nie chcemy)
        ///					'ALL' - wszystko
        ///					 null - nic
        ///				[1,2,...] - to, co w liście
        /// </summary>
        public Dictionary<string, object> data = new Dictionary<string, object>();

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Subscribe() : base()
        {
            // The keys of data are market names or "statistic". The values are built by the caller
            // in the shape shown above.
            this.op = "subscribe";
        }

        /// <summary>
        /// Subskrypcja
        /// </summary>
        public class SubscribeItem
        {
            /// <summary>
            /// Flaga dla transakcji
            /// </summary>
            public bool? data1 = null;
            /// <summary>
            /// Flaga dla agregatów
            /// </summary>
            public bool? data2 = null;
            /// <summary>
            /// Flaga dla indeksu dziennego
            /// </summary>
            public bool? data3 = null;
            /// <summary>
            /// Flaga dla raportów statusów lub błąd dostawcy
            /// </summary>
            public bool? status = null;
            /// <summary>
            /// Lista subskrypcji dla ofert, nazwy oddzielone przecinkiem, null dla wyłączenia, "ALL" dla wszystkich
            /// </summary>
            public object offers = null;
            /// <summary>
            /// Lista subskrypcji dla transakcji, nazwy oddzielone przecinkiem, null dla wyłączenia, "ALL" dla wszystkich
            /// </summary>
            public object trades = null;
        }

        /// <summary>
        /// Opcje odbioru statystyk
        /// </summary>
        public class SubscribeStatistic
        {
            /// <summary>
            /// null - nie będą to słane 0 - co 10 sek, jeżeli jest cosik nowego 1 - co minutę jeżeli coś nowego, 2 - co 5 min jezeli cosik nowego
            /// </summary>
            public int? count;
        }
    }
}
