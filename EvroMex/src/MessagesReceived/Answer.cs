/*
 * Base for received FIX answers. Parse walks the decoded code/value pairs, lets AnswerId claim the
 * fields it recognises and hands the rest to the subclass's ParseSpecificField. Validate then
 * checks AnswerId, compares its message type with the one each subclass passes to the constructor,
 * and finally runs the OnValidate hook. Process overrides pass the filled answer to
 * MessageProcessor.
 */
using static EvroMex.TallelioDataParser;
using ElteVex.Debugging;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace EvroMex.MessagesReceived
{
    public abstract class Answer
    {
        private AnswerId _answerId = new AnswerId();

        public AnswerId AnswerId { get { return _answerId; } }

        private readonly string _msgType;

        internal IFixMessageProcessor MessageProcessor;

        internal Answer(string msgType)
        {
            _msgType = msgType;
        }

        /// <summary>
        /// Returns false only when a handler throws, for example Int32.Parse on non-numeric text.
        /// The exception is logged with ToString, and the remaining pairs are not read. The result
        /// of ParseSpecificField is ignored, so unknown codes are skipped.
        /// </summary>
        internal bool Parse(List<CodeValue> codesValues)
        {
            try
            {
                for (int index = 0; index < codesValues.Count; index++)
                {
                    var codeValue = codesValues[index];
                    // Blank values never reach AnswerId or the subclass.
                    if (string.IsNullOrWhiteSpace(codeValue.Value))
                        continue;

                    if (!_answerId.Parse(codeValue.Code, codeValue.Value))
                    {
                        ParseSpecificField(codeValue.Code, codeValue.Value);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.WriteLine(string.Format("Wyjątek podczas parsowania komunikatu fix: {0}, {1}", ToString(),
                    ex), "AppError");
            }
            return false;
        }

        internal bool Validate()
        {
            if (!_answerId.Validate())
            {
                Logger.WriteLine("");
                Logger.WriteLine("   Odebrano niepoprawny komunikat!!!   ");
                Logger.WriteLine("");
                return false;
            }

            // For example, BusinessMessageReject expects "j"; a mismatch fails here, before
            // OnValidate runs.
            if (_answerId.MessageType != _msgType)
            {
                Logger.WriteLine("");
                Logger.WriteLine("   Odebrano komunikat o niepoprawnym typie!!!   ");
                Logger.WriteLine("");
                return false;
            }

            return OnValidate();
        }

        internal virtual bool OnValidate()
        {
            return true;
        }

        internal static string GetSafeValue(string value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            return value;
        }

        protected abstract bool ParseSpecificField(int code, string value);

        internal abstract void Process();

        /// <summary>
        /// Finds a public property by name and assigns the FixValueParser.ParseDouble result to it;
        /// a blank name or an unknown property is ignored.
        /// </summary>
        protected void SetProperty(string propName, string value)
        {
            if (!string.IsNullOrWhiteSpace(propName))
            {
                PropertyInfo prop = GetType().GetRuntimeProperty(propName);
                if ((Object)prop != null)
                {
                    prop.SetValue(this, FixValueParser.ParseDouble(value), null);
                }
            }
        }

        protected void SetPropertyAsString(string propName, string value)
        {
            if (!string.IsNullOrWhiteSpace(propName))
            {
                PropertyInfo prop = GetType().GetRuntimeProperty(propName);
                if ((Object)prop != null)
                {
                    prop.SetValue(this, value, null);
                }
            }
        }

    }
}
