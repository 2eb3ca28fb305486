/*
 * Holds one history entry as deserialized from JSON by Newtonsoft.Json and reports which series
 * the entry carries. Every field is nullable, so absent keys stay null, and the timestamp is read
 * as Unix time through UnixDateTimeConverter.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WasClient.History
{
    internal class IntermediateHistoryData
    {
        [JsonConverter(typeof(UnixDateTimeConverter))]
        public DateTime? t;            // date

        public double? p;              // value
        public double? v;              // volume
        public double? l;              // volume ask?
        public double? u;              // volume bid?
        public double? e;              // volume buy
        public double? i;              // lop

        public double? o;              // open
        public double? m;              // low
        public double? x;              // high
        public double? c;              // close

        /// <summary>
        /// Either p or c counts, so a value series is present for both plain and aggregate entries.
        /// </summary>
        public bool HasValueSeries => p != null || c != null;

        public bool HasVolumeSeries => v != null || l != null || u != null || e != null;

        public bool HasLopSeries => i != null;

        public bool HasOpenSeries => o != null;

        public bool HasMinSeries => m != null;

        public bool HasMaxSeries => x != null;

        /// <summary>
        /// A plain entry has p, and an aggregate entry lacks p but has all of o, m, x and c. Any
        /// other shape throws, for example p null with only c set.
        /// </summary>
        public bool IsAggregateEntry
        {
            get
            {
                if (p == null && o != null && m != null && x != null && c != null )
                {
                    return true;
                }

                if (p != null) 
                {
                    return false;
                }

                throw new Exception("źle sformatowane dane historyczne");
            }
        }
    }
}
