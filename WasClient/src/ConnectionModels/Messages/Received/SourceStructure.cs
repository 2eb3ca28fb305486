using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex;
using ElteVex.Proxy.DataStructs;
using ElteVex.Proxy.Extensions;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Informacje przekazane z serwera o typach serii
    /// </summary>
    class SourceStructure : BaseWasMessage
    {
        /// <summary>
        /// Tablica z nazwami źródeł
        /// </summary>
        public string[] source;

        /// <summary>
        /// Informacje o strukturze
        /// </summary>
        public Dictionary<string, sourceStructure_Impl> sourceStructure;

        /// <summary>
        /// Informacja o pojedynczej strukturze
        /// </summary>
        public class sourceStructure_Impl
        {
            /// <summary>
            /// Nazwa źródła (skrócona)
            /// </summary>
            public string source;
            
            /// <summary>
            /// Id w bazie danych
            /// </summary>
            public int? id;

            /// <summary>
            /// Nazwa źródła
            /// </summary>
            public string name;

            /// <summary>
            /// Pełna nazwa źródła
            /// </summary>
            public string fullname;

            /// <summary>
            /// Pełna nazwa angielska źródła
            /// </summary>
            public string fullname_en;

            /// <summary>
            /// Kategorie dla źródła
            /// </summary>
            public Dictionary<string, categories_Impl> categories;

            /// <summary>
            /// Kategoria
            /// </summary>
            public class categories_Impl
            {
                /// <summary>
                /// Nazwa kategorii
                /// </summary>
                public string name;
                /// <summary>
                /// Nazwa predekladu dla panelu w zależności od instrumentu
                /// </summary>
                public string template;
                /// <summary>
                /// Dostępne wartości w danej kategorii
                /// </summary>
                public string[] variables;

                /// <summary>
                /// Dane, jakie pojawiają się z transakcji (tradePrice, tradeTurnover/tradeVolume, openInterest)
                /// </summary>
                public SeriesId[] GetCategorySeries()
                {
                    // The HashSet collapses tradeTurnover and tradeVolume into a single VOLUME
                    // entry. Names that are not recognised are ignored. This throws if variables
                    // is null.
                    HashSet<SeriesId> result = new HashSet<SeriesId>();

                    foreach (string variable in variables)
                    {
                        switch (variable)
                        {
                            case "tradePrice":
                                result.Add(SeriesId.VALUE);
                                break;

                            case "tradeTurnover":
                            case "tradeVolume":
                                result.Add(SeriesId.VOLUME);
                                break;

                            case "openInterest":
                                result.Add(SeriesId.LOP);
                                break;
                        }
                    }

                    return result.ToArray();
                }

                /// <summary>
                /// Bo serwer nie zwróci wolumenu i dlatego nie będzie brane pod uwagę.
                /// </summary>
                public bool IsNoVolumeInMetadata()
                {
                    // This is true when tradeVolume is absent, even if tradeTurnover is present.
                    return !Array.Exists(variables, element => element == "tradeVolume");
                }
            }
        }
    }
}
