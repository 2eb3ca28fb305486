/*
 * Reads a JSON array into T[] by parsing each element with T's static Parse(string, culture). It
 * returns null instead of an array when the array is empty or begins with null, and it never
 * writes.
 */
namespace WasClient.ConnectionModels.Messages.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using Newtonsoft.Json;

    internal class WasNullArrayConverter<T> : JsonConverter<T[]>
    {
        public override bool CanRead => true;
        public override bool CanWrite => false;

        public override T[] ReadJson(JsonReader reader, Type objectType, T[] existingValue, bool hasExistingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new JsonException("oczekiwano tablicy");
            }

            // Looked up by reflection on every read; a type without such a Parse method is
            // rejected.
            var parseFunc = typeof(T).GetMethod("Parse", new[] { typeof(string), typeof(CultureInfo) });

            if (parseFunc == null)
            {
                throw new JsonException("typ powinien być parsowalny");
            }

            // ReadAsString moves onto the first element. An empty array or a null first element
            // returns null for the whole array, and the reader is advanced to the closing bracket.
            var el = reader.ReadAsString();
            if (reader.TokenType == JsonToken.Null || el == null)
            {
                while (reader.TokenType != JsonToken.EndArray && reader.Read()) { }
                return null;
            }

            var list = new List<string>() { el };
            do
            {
                el = reader.ReadAsString();
                // Null elements after the first are skipped, so [1,null,2] gives two items.
                if (el != null) list.Add(el);
            }
            while (reader.TokenType != JsonToken.EndArray);

            // The invariant culture makes "1.5" read as 1.5 whatever the device locale.
            return list.Select((str) => (T)parseFunc.Invoke(null, new object[] { str, CultureInfo.InvariantCulture })).ToArray();
        }

        /// <summary>
        /// CanWrite is false, so the serializer never calls this.
        /// </summary>
        public override void WriteJson(JsonWriter writer, T[] value, JsonSerializer serializer)
        {
        }
    }
}
