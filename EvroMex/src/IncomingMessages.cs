/*
 * Holds the event-argument types handed out when PAP news lists, single news items and attachments
 * arrive, along with char-backed enumeration wrappers for chart and outlook kinds. Each event-args
 * type overrides IsValid, so a consumer can check that the payload was filled in before using it.
 * FixValueParser turns raw FIX field text into numbers, booleans and dates.
 */
using System.Collections.Generic;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.EnumTools;

namespace EvroMex
{
    public class PapFilterNewsEventArgs : ReceiveMessageEventArgs
    {
        /// <summary>
        /// Set from inside this assembly after construction; IsValid reports false when the list is
        /// null or empty, so an empty result counts as invalid.
        /// </summary>
        public List<PapNews> ListPapNews { get; internal set; }
        public bool ReceiveAllPapNews { get; internal set; }

        public override bool IsValid
        {
            get { return ListPapNews != null && ListPapNews.Count > 0; }
        }
    }

    public class ChartType : EnumerationChar<ChartType, ChartType.ChartTypeValue> 
    {
        /// <summary>
        /// Wraps a raw enum value in a new instance, so code can assign a ChartTypeValue directly
        /// where a ChartType is expected.
        /// </summary>
        static public implicit operator ChartType(ChartTypeValue someValue)
        {
            return new ChartType {_value = someValue};
        }

        public enum ChartTypeValue
        {
            /// <summary>
            /// -1 cannot equal any character code, since those are zero or more.
            /// </summary>
            Unknow = -1,
            Block = 'B',
            Line = 'L',
            /// <summary>
            /// An alias with the same value 'L', so Linear and Line compare equal.
            /// </summary>
            Linear = Line,
        }
    }

    internal static class FixValueParser
    {
        /// <summary>
        /// Uses the fixed en-US culture, so "1.5" parses as 1.5 whatever the device's culture; null
        /// or malformed text throws.
        /// </summary>
        internal static double ParseDouble(string value)
        {
            return double.Parse(value, _cultureInfo);
        }

        internal static float ParseFloat(string value)
        {
            return float.Parse(value, _cultureInfo);
        }

        /// <summary>
        /// Only the exact text "Y" or "1" gives true; "y", "N", empty and null all give false.
        /// </summary>
        internal static bool ParseBool(string value)
        {
            if (value == "Y" || value == "1")
                return true;
            return false;
        }

        /// <summary>
        /// Picks the extended format when the length matches it and the base format otherwise; text
        /// that fits neither throws FormatException, and null throws on the Length access.
        /// </summary>
        internal static System.DateTime ParseDateTime(string value)
        {
            if (value.Length == FixDefines.FixDateTimeFormatEx.Length)
            {
                return System.DateTime.ParseExact(value, FixDefines.FixDateTimeFormatEx, null);
            }

            return System.DateTime.ParseExact(value, FixDefines.FixDateTimeFormat, null);
        }

        internal static System.DateTime ParseDate(string value)
        {
            return System.DateTime.ParseExact(value, FixDefines.FixDateFormat, null);
        }

        internal static System.DateTime ParseUtcDateTime(string value)
        {
            if (value.Length == FixDefines.FixDateTimeFormatEx.Length)
            {
                // The parsed value has Kind Unspecified, which ToLocalTime treats as UTC, so the
                // result is shifted to the device's local time.
                return System.DateTime.ParseExact(value, FixDefines.FixDateTimeFormatEx, null).ToLocalTime();
            }

            return System.DateTime.ParseExact(value, FixDefines.FixDateTimeFormat, null).ToLocalTime();
        }

        internal static System.DateTime ParseTimeHM(string value)
        {
            // Accepts text in either of the two allowed formats and throws if neither matches.
            return System.DateTime.ParseExact(value, _allowableTimeFormats, null, System.Globalization.DateTimeStyles.None);
        }

        private static System.Globalization.CultureInfo _cultureInfo = new System.Globalization.CultureInfo("en-US");
        private static string[] _allowableTimeFormats = new string[]{ FixDefines.FixDateTimeHMFormat1 , FixDefines.FixDateTimeHMFormat2 };
    }
    
    public class AttachmentEventArgs : ReceiveMessageEventArgs
    {
        public AttachmentRespond Attachment { get; private set; }
        
        public override bool IsValid
        {
            get { return Attachment != null; }            
        }

        public AttachmentEventArgs(AttachmentRespond attachment)
        {
            Attachment = attachment;
        }
    }

    public class PapNewsEventArgs : ReceiveMessageEventArgs
    {
        public PapNews PapNews { get; private set; }

        public override bool IsValid
        {
            get { return PapNews != null; }            
        }

        /// <summary>
        /// Internal, so only this assembly creates these arguments.
        /// </summary>
        internal PapNewsEventArgs(PapNews papNews)
        {
            PapNews = papNews;
        }
    }

    public class OutlookType : ElteVex.EnumTools.EnumerationChar<OutlookType, OutlookType.OutlookTypeValue>
    {
        static public implicit operator OutlookType(OutlookTypeValue someValue)
        {
            return new OutlookType { _value = someValue };
        }

        public enum OutlookTypeValue
        {
            Unknow = -1,
            Outlook = 'O',
            Notification = 'N',
            Both = 'B',
            // Outlook only: not raised as a notification; X: none
            IncrementalNews = Outlook,
            X = Unknow,
        }
    }
}
