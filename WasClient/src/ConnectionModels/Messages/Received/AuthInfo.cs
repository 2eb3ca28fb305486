using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Informacja jakie źródła i jakie możliwości posiada dany użytkownik
    /// </summary>
    class AuthInfo : BaseWasMessage
    {
        /// <summary>
        /// Informacje o źródłach i limitach użytkownika
        /// </summary>
        public authinfo_Impl authinfo;

        /// <summary>
        /// Opcje użytkownika
        /// </summary>
        public class authinfo_Impl
        {
            /// <summary>
            /// Informacje o źródłach
            /// </summary>
            public sources_Impl sources;

            /// <summary>
            /// Jak często prosić o hello
            /// </summary>
            public int? ttl;
            /// <summary>
            /// Kiedy wygasa subskrybcja
            /// </summary>
            public int? expire;

            /// <summary>
            /// Informacje o danym źródle
            /// </summary>
            public class sources_Impl
            {
                /// <summary>
                /// Informacje o źródłach
                /// </summary>
                [NonSerialized]
                public IEnumerable<KeyValuePair<string, sources_Impl_Ext>> Data;

                /// <summary>
                /// odczytywanie poprzez reflekcję i nazwy pól
                /// </summary>
                [JsonExtensionData]
                private Dictionary<string, JToken> _extensionData;

                /// <summary>
                /// Dane źródła
                /// </summary>
                public class sources_Impl_Ext
                {
                    /// <summary>
                    /// Przedziały dla agregatów
                    /// </summary>
                    public string[] aggregations;
                    /// <summary>
                    /// Ilość ofert na żywo dla źródła
                    /// </summary>
                    public int? offers;
                    /// <summary>
                    /// Dane w czasie prawdziwym dla źródła
                    /// </summary>
                    public bool? rt;
                }

                /// <summary>
                /// odczytywanie poprzez reflekcję i nazwy pól dynamiczny źródeł i ich wartości
                /// </summary>
                /// <param name="context"></param>
                [System.Runtime.Serialization.OnDeserialized]
                public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
                {
                    // Every unmapped JSON property is treated as a source entry keyed by source
                    // name. The projection is lazy, so each enumeration of Data deserializes the
                    // entries again.
                    if (this._extensionData != null)
                        this.Data = this._extensionData.Select(pair => new KeyValuePair<string, sources_Impl_Ext>(pair.Key, pair.Value.ToObject<sources_Impl_Ext>()));
                }
            }
        }
    }
}
