/*
 * Translates between the host platform's subscription intervals, the provider's own interval codes
 * and the text tokens used for history requests. IntervalToProviderInterval reduces a requested
 * interval to one of five provider intervals. ProviderIntervalToTextInterval turns that into its
 * text token, and IdDataToIntervalData goes back from a stored integer interval to a platform
 * IntervalData. Every method throws for an interval outside its handled cases.
 */
using System;
using ElteVex.Containers;
using ElteVex.Enums;
using ElteVex.HistoryData.Column;
using ElteVex.HistoryData.Values;
using ElteVex.Provider;

namespace WasClient.History
{
    internal static class HistoryDefines
    {
        /// <summary>
        /// IdDataToIntervalData casts these members to int and compares them with IdData.Interval,
        /// so changing a value changes which stored ids are recognised.
        /// </summary>
        public enum ProviderInterval
        {
            Tick = 0,
            Min1 = 1,
            Min10 = 10,
            Hour = 60,
            EOD = 1440,
        }

        /// <summary>
        /// ProviderIntervalToTextInterval pairs these tokens one-to-one with the ProviderInterval
        /// members.
        /// </summary>
        public static class ProviderIntervalString
        {
            public const string Tick = "trades";
            public const string Min1 = "m1";
            public const string Min10 = "m10";
            public const string Hour = "h1";
            public const string EOD = "eod";
        }

        /// <summary>
        /// Only the interval kind, and for minutes the multiplicity, decides the result. Coarser
        /// requests are served from a finer provider series: Week or Year both map to EOD, and Hour
        /// with any multiplicity maps to Hour.
        /// </summary>
        public static ProviderInterval IntervalToProviderInterval(SubscribeParams parameters)
        {
            ProviderInterval interval;
            switch(parameters.SubscribeDataTypeAndInterval.IntervalData.Interval)
            {
                case ElteVex.Enums.Interval.Tick:
                case ElteVex.Enums.Interval.TickPT:
                    interval = ProviderInterval.Tick;
                    break;

                case ElteVex.Enums.Interval.Minute:
                    // Multiplicities 10 to 50 in steps of ten use the ten-minute series, and any
                    // other value, such as 5 or 60, falls back to Min1. For example, Minute x30
                    // gives Min10, whose text token is m10.
                    switch (parameters.SubscribeDataTypeAndInterval.IntervalData.Multiplicity)
                    {
                        case 10:
                        case 20:
                        case 30:
                        case 40:
                        case 50:
                            interval = ProviderInterval.Min10;
                            break;

                        default:
                            interval = ProviderInterval.Min1;
                            break;
                    }
                    break;

                case ElteVex.Enums.Interval.Hour:
                    interval = ProviderInterval.Hour;
                    break;

                case ElteVex.Enums.Interval.Day:
                case ElteVex.Enums.Interval.Week:
                case ElteVex.Enums.Interval.Month:
                case ElteVex.Enums.Interval.Year:
                    interval = ProviderInterval.EOD;
                    break;

                // Any Interval value not listed above throws instead of returning a default.
                default:
                    throw new Exception("Nieobsługiwany interwał dla historii");
            }
            return interval;
        }

        public static string ProviderIntervalToTextInterval(ProviderInterval interval)
        {
            switch (interval)
            {
                case ProviderInterval.Tick:
                    return ProviderIntervalString.Tick;

                case ProviderInterval.Min1:
                    return ProviderIntervalString.Min1;

                case ProviderInterval.Min10:
                    return ProviderIntervalString.Min10;

                case ProviderInterval.Hour:
                    return ProviderIntervalString.Hour;

                case ProviderInterval.EOD:
                    return ProviderIntervalString.EOD;

                default:
                    throw new Exception("Nieobsługiwany interwał dla historii");
            }
        }

        /// <summary>
        /// Returns the base interval of each provider series, not the originally requested one: a
        /// stored Min10 id gives Minute with multiplicity 10 even if 30 minutes was asked for. The
        /// switch compares against the enum's int values, so IdData.Interval must hold those
        /// numbers.
        /// </summary>
        public static IntervalData IdDataToIntervalData(IdData data)
        {
            switch (data.Interval)
            {
                case (int) ProviderInterval.Tick:
                    return new IntervalData(ElteVex.Enums.Interval.Tick, 1);

                case (int) ProviderInterval.Min1:
                    return new IntervalData(ElteVex.Enums.Interval.Minute, 1);

                case (int) ProviderInterval.Min10:
                    return new IntervalData(ElteVex.Enums.Interval.Minute, 10);

                case (int) ProviderInterval.Hour:
                    return new IntervalData(ElteVex.Enums.Interval.Hour, 1);

                case (int) ProviderInterval.EOD:
                    return new IntervalData(ElteVex.Enums.Interval.Day, 1);

                default:
                    throw new Exception("Nieobsługiwany interwał dla historii");
            }
        }

    }
}
