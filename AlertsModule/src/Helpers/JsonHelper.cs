/*
 * Newtonsoft.Json helpers for the alerts API. Two read-only converters normalize incoming values.
 * The stream readers extract the payload held in the first property of the response's root object.
 * A lookup returns the JSON name declared on a property. Each stream reader parses the whole
 * stream into a JObject and disposes the reader, which also closes the stream.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AlertsModule.Helpers
{
    public class JsonUnixDateTimeConverter : JsonConverter<DateTime?>
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        public JsonUnixDateTimeConverter()
        {
        }

        /// <summary>
        /// Treats the token as whole seconds since 1970-01-01 UTC and returns local time; for
        /// example, 86400 is 1970-01-02 00:00 UTC before conversion. The value must arrive as an
        /// integer, because casting a boxed double or string to long throws. JSON null gives null.
        /// </summary>
        public override DateTime? ReadJson(JsonReader reader, Type objectType, DateTime? existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                dt = dt.AddSeconds((long)reader.Value).ToLocalTime();
                return dt;
            }
            return null;
        }

        /// <summary>
        /// Empty because CanWrite is false; these values cannot be written through this converter.
        /// </summary>
        public override void WriteJson(JsonWriter writer, DateTime? value, JsonSerializer serializer)
        {
        }
    }

    public class JsonPhoneNoConverter : JsonConverter<string>
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        public JsonPhoneNoConverter()
        {
        }

        /// <summary>
        /// Removes a leading "+48" only; for example, "+48123456789" becomes "123456789". Other
        /// prefixes, and numbers without a plus, are returned unchanged.
        /// </summary>
        public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.Value != null)
            {
                var txtNum = (string)reader.Value;
                if(txtNum.StartsWith("+48"))
                {
                    txtNum = txtNum.Remove(0, 3);
                }
                return txtNum;
            }
            return null;
        }

        public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
        {
        }
    }

    public static class JsonHelper
    {
        /// <summary>
        /// The root must be a JSON object, because a top-level array fails the cast. Disposing the
        /// StreamReader also closes ReadStrem, so the stream cannot be read again afterwards.
        /// </summary>
        public static JObject GetJObject(Stream ReadStrem)
        {
            using (StreamReader reader = new StreamReader(ReadStrem))
            {
                using (JsonTextReader jsonReader = new JsonTextReader(reader))
                {
                    return (JObject)new JsonSerializer().Deserialize(jsonReader);
                }
            }
        }

        /// <summary>
        /// Takes the value of the root's first property. If that value is an array, its first
        /// element is converted; otherwise the value itself is. For example,
        /// {"alertdefinition":[{...},{...}]} yields the first definition. A root object with no
        /// properties throws.
        /// </summary>
        public static T ItemFromStream<T>(Stream ReadStrem)
        {
            T Obj = default(T);
            JObject jObj = GetJObject(ReadStrem);

            if (jObj != null)
            {
                JProperty prop = jObj.First.ToObject<JProperty>();
                JToken token = prop.Value ?? jObj[prop.Name];

                if (token.Type == JTokenType.Array)
                {
                    Obj = token.Select(x => x.ToObject<T>()).FirstOrDefault();
                }
                else
                {
                    Obj = token.ToObject<T>();
                }
            }

            return Obj;
        }

        /// <summary>
        /// Any exception becomes false with default(T). True does not guarantee an item, since a
        /// successful parse can still yield null, so callers must check the result as well.
        /// </summary>
        public static bool TryItemFromStream<T>(Stream ReadStrem, out T GetObject)
        {
            try
            {
                GetObject = ItemFromStream<T>(ReadStrem);
            }
            catch (Exception)
            {
                GetObject = default(T);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike ItemFromStream there is no null check, and the first property must hold an array.
        /// Converting each element waits until the result is enumerated, though by then the stream
        /// is already read and closed.
        /// </summary>
        public static IEnumerable<T> EnumerableFromStream<T>(Stream ReadStrem)
        {
            JObject jobj = GetJObject(ReadStrem);
            JProperty prop = jobj.First.ToObject<JProperty>();
            JToken token = prop.Value ?? jobj[prop.Name];
            return token.Select(x => x.ToObject<T>());
        }
    }

    public static class JsonHelper<T>
    {
        /// <summary>
        /// Returns PropertyName from the JsonProperty attribute on the selected property; for
        /// example, x =&gt; x.Isin on AlertDefinitionData gives "isin". A selector that is not a
        /// plain member access, including one wrapped in a conversion, gives null. A field, or a
        /// property without the attribute, throws.
        /// </summary>
        public static string GetJsonPropertyName<TValue>(System.Linq.Expressions.Expression<Func<T, TValue>> selector)
        {
            System.Linq.Expressions.Expression body = selector;
            if (body is System.Linq.Expressions.LambdaExpression)
            {
                body = ((System.Linq.Expressions.LambdaExpression)body).Body;
            }
            switch (body.NodeType)
            {
                case System.Linq.Expressions.ExpressionType.MemberAccess:
                    var propInfo = (PropertyInfo)((System.Linq.Expressions.MemberExpression)body).Member;
                    return propInfo.GetCustomAttribute<JsonPropertyAttribute>().PropertyName;
                default:
                    return null;
            }
        }
    }
}
