/*
 * Turns one raw server message into a typed message object. ProcessMessageData parses the text,
 * reads its op field and picks, by that name, a private static method of the nested class, which
 * deserializes the whole JSON object into the model for that op. A new received message type needs
 * only a method in ReceivedMessageParserFunc named exactly like its op value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using WasClient.ConnectionModels.Messages.Received;
using WasClient.ConnectionModels.Messages.Received.Objects;

namespace WasClient.ConnectionModels
{
    internal static class ReceivedMessageParser
    {
        public static BaseWasMessage ProcessMessageData(string messageJson)
        {
            if (string.IsNullOrEmpty(messageJson))
                throw new ArgumentNullException(nameof(messageJson), "komunikat serwera jest pusty");
            
            // JObject.Parse throws if the text is not valid JSON or its root is not an object, so
            // arrays or bare values never reach the op check.
            JObject messageJsonParsed = JObject.Parse(messageJson);
            string op = messageJsonParsed.Value<string>("op");

            if (string.IsNullOrEmpty(op))
                throw new ArgumentNullException(nameof(messageJson), "parametr op komunikatu jest pusty");

            // The lookup matches the method name exactly and, without IgnoreCase,
            // case-sensitively: an op of "authinfo" finds authinfo, while "authInfo" finds
            // nothing.
            var functionToCall = typeof(ReceivedMessageParserFunc).GetMethod(op, System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);

            // Invoke wraps any exception thrown inside the parsing method in a
            // TargetInvocationException. An op with no matching method ends in
            // NotImplementedException instead.
            if (functionToCall != null)
                return (BaseWasMessage)functionToCall.Invoke(null, new object[] { messageJsonParsed });
            else
                throw new NotImplementedException("nie znaleziono funkcji parsującej");
        }

        /// <summary>
        /// Each method name here is an op value. ToObject also runs the target type's
        /// OnDeserialized callback, which fills derived members such as Data.Instruments.
        /// </summary>
        private static class ReceivedMessageParserFunc
        {
            private static Error error(JObject messageJson)
            {
                return messageJson.ToObject<Error>();
            }
            private static AuthInfo authinfo(JObject messageJson)
            {
                return messageJson.ToObject<AuthInfo>();
            }
            private static Messages.Received.Version version(JObject messageJson)
            {
                return messageJson.ToObject<Messages.Received.Version>();
            }
            private static Hello hello(JObject messageJson)
            {
                return messageJson.ToObject<Hello>();
            }
            private static SourceStructure sourceStructure(JObject messageJson)
            {
                return messageJson.ToObject<SourceStructure>();
            }
            private static Status status(JObject messageJson)
            {
                return messageJson.ToObject<Status>();
            }
            private static St st(JObject messageJson)
            {
                return messageJson.ToObject<St>();
            }
            private static Es es(JObject messageJson)
            {
                return messageJson.ToObject<Es>();
            }
            private static InstrumentList instrumentList(JObject messageJson)
            {
                return messageJson.ToObject<InstrumentList>();
            }
            private static InstrumentInfo instrumentInfo(JObject messageJson)
            {
                return messageJson.ToObject<InstrumentInfo>();
            }
            private static Data data(JObject messageJson)
            {
                return messageJson.ToObject<Data>();
            }
        }
    }
}
