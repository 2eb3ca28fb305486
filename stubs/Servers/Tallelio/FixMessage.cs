// Stand-in of the trading (Tallelio) server: one FIX-like message, its type (35) and body fields
// in order; header fields are added by FixCodec.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Servers.Tallelio
{
    public class FixMessage
    {
        public string Type { get; }

        public List<KeyValuePair<int, string>> Fields { get; } = new List<KeyValuePair<int, string>>();

        public FixMessage(string type)
        {
            Type = type;
        }

        public string Get(int tag)
        {
            foreach (var field in Fields)
            {
                if (field.Key == tag)
                {
                    return field.Value;
                }
            }
            return null;
        }

        public List<string> GetAll(int tag)
        {
            return Fields.Where(f => f.Key == tag).Select(f => f.Value).ToList();
        }

        public double GetDouble(int tag, double otherwise = 0)
        {
            return double.TryParse(Get(tag), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : otherwise;
        }

        public int GetInt(int tag, int otherwise = 0)
        {
            return int.TryParse(Get(tag), out int value) ? value : otherwise;
        }

        public DateTime? GetDate(int tag)
        {
            return DateTime.TryParseExact(Get(tag), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value) ? value : (DateTime?)null;
        }

        // Null values are left out; numbers are written without grouping, dates as yyyyMMdd (UTC
        // yyyyMMdd-HH:mm:ss with a time). A field the client reads length-prefixed gets its length
        // field (tag - 1) first.
        public FixMessage Add(int tag, object value)
        {
            if (value == null)
            {
                return this;
            }
            string text = value switch
            {
                double d => d.ToString("0.####", CultureInfo.InvariantCulture),
                DateTime t => t.TimeOfDay == TimeSpan.Zero ? t.ToString("yyyyMMdd") : t.ToUniversalTime().ToString("yyyyMMdd-HH:mm:ss"),
                bool b => b ? "Y" : "N",
                _ => Convert.ToString(value, CultureInfo.InvariantCulture),
            };
            if (FixCodec.EncodedOutbound.Contains(tag))
            {
                Fields.Add(new KeyValuePair<int, string>(tag - 1, FixCodec.Latin2.GetByteCount(text).ToString()));
            }
            Fields.Add(new KeyValuePair<int, string>(tag, text));
            return this;
        }

        public override string ToString()
        {
            return Type + ": " + string.Join("|", Fields.Select(f => f.Key + "=" + f.Value));
        }
    }
}
