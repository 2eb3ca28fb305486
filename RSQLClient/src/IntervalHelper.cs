using System;
using ElteVex.Containers;
using ElteVex.Enums;
using RSQLClient.Enums;
using ElteVex;

namespace RSQLClient
{
    /// <summary>
    /// Pomocnik do obsługi interwałów
    /// </summary>
    public static class IntervalHelper
    {

        #region translacje interwałów

        /// <summary>
        /// Tłumaczenie interwału wewnętrznego na statycznego 
        /// </summary>
        /// <param name="intervalData">Interwał</param>
        /// <returns>Element typu <see cref="RSQLClient.Enums.StaticaInterval"/></returns>
        /// <exception cref="System.ArgumentException">Wyjątek rzucany jeżeli nie rozpoznano interwału</exception>
        internal static StaticaInterval TranslateToStatica(IntervalData intervalData)
        {
            Interval interval = intervalData.Interval;
            ushort multiplicity = intervalData.Multiplicity;

            switch (interval)
            {
                case Interval.Tick:
                case Interval.IntraDay:
                    return StaticaInterval.Tick;

                case Interval.Minute:
                    // A multiple of 10 minutes (10, 20, 30 and also 0) maps to TenMinutes. All
                    // others, such as 1, 5 or 15, map to Minute.
                    return (multiplicity % 10 <= 0) ? StaticaInterval.TenMinutes : StaticaInterval.Minute;

                case Interval.Hour:
                    return StaticaInterval.Hour;

                case Interval.Day:
                case Interval.Week:
                case Interval.Month:
                case Interval.Year:
                    return StaticaInterval.EoD;
            }

            throw new ArgumentException("Nierozpoznay typ interwału");
        }

        /// <summary>
        /// Tłumaczenie interwału statycznego na wewnętrzny
        /// </summary>
        /// <param name="staticaInterval">Interwał statyczny</param>
        /// <returns>Wyliczony interwał wewnętrzny</returns>
        /// <exception cref="System.ArgumentException">Wyjątek rzucany jeżeli nie rozpoznano interwału statycznego</exception>
        internal static IntervalData TranslateFromStatica(StaticaInterval staticaInterval)
        {
            IntervalData result = new IntervalData();
            // Multiplicity defaults to 1. Only TenMinutes changes it.
            result.Multiplicity = 1;

            switch (staticaInterval)
            {
                case StaticaInterval.Tick:
                    result.Interval = Interval.Tick;
                    break;

                case StaticaInterval.Minute:
                    result.Interval = Interval.Minute;
                    break;

                case StaticaInterval.TenMinutes:
                    result.Interval = Interval.Minute;
                    result.Multiplicity = 10;
                    break;

                case StaticaInterval.Hour:
                    result.Interval = Interval.Hour;
                    break;

                case StaticaInterval.EoD:
                    result.Interval = Interval.Day;
                    break;

                default:
                    throw new ArgumentException(string.Format("Niepoprawny interwał (staticaInterval == {0})", staticaInterval));
            }
            return result;
        }

        #endregion


        #region Predefiniowane interwały 1, 5, 10, 15, 20, 30 min, Hour, Day, Week, IntraDay / Tick


        /// <summary>
        /// Tick
        /// </summary>
        public static readonly IntervalData IntervalTick = new IntervalData(Interval.Tick, 1);

        /// <summary>
        /// 1m
        /// </summary>
        public static readonly IntervalData Interval1M = new IntervalData(Interval.Minute, 1);

        /// <summary>
        /// 5m
        /// </summary>
        public static readonly IntervalData Interval5M = new IntervalData(Interval.Minute, 5);

        /// <summary>
        /// 10m
        /// </summary>
        public static readonly IntervalData Interval10M = new IntervalData(Interval.Minute, 10);

        /// <summary>
        /// 15m
        /// </summary>
        public static readonly IntervalData Interval15M = new IntervalData(Interval.Minute, 15);

        /// <summary>
        /// 20m
        /// </summary>
        public static readonly IntervalData Interval20M = new IntervalData(Interval.Minute, 20);

        /// <summary>
        /// 30m
        /// </summary>
        public static readonly IntervalData Interval30M = new IntervalData(Interval.Minute, 30);

        /// <summary>
        /// 1h
        /// </summary>
        public static readonly IntervalData IntervalHour = new IntervalData(Interval.Hour, 1);

        /// <summary>
        /// 1d
        /// </summary>
        public static readonly IntervalData IntervalDay = new IntervalData(Interval.Day, 1);

        /// <summary>
        /// 7d
        /// </summary>
        public static readonly IntervalData IntervalWeek = new IntervalData(Interval.Day, 7);

        #endregion


        #region staty interwałów

        /// <summary>
        /// Zwraca zalecaną domyślną ilośc dni wczytywanych przy zmianie wykresu
        /// </summary>
        /// <param name="intervalData">Interwał</param>
        /// <param name="tablet">czy uruchomiony na tablecie</param>
        /// <returns>Zalecana ilośc dni wczytywanych przy zmianie wykresu</returns>
        /// <exception cref="System.ArgumentException">Wyjątek rzucany jeżeli nie rozpoznano interwału</exception>
        public static int GetDefaultDayCountForInterval(IntervalData intervalData, bool tablet)
        {
            if (intervalData.Equals(IntervalTick))
            {
                return tablet ? 3 : 1;
            }
            else if (intervalData.Equals(Interval1M) || intervalData.Equals(Interval5M) || intervalData.Equals(Interval10M) || intervalData.Equals(Interval15M) || intervalData.Equals(Interval20M) || intervalData.Equals(Interval30M))
            {
                return 5;

            }
            else if (intervalData.Equals(IntervalHour))
            {
                return 10;
            }
            else if (intervalData.Equals(IntervalDay))
            {
                return 365;
            }
            else if (intervalData.Equals(IntervalWeek))
            {
                // A week interval asks for all available history.
                return int.MaxValue;
            }

            throw new ArgumentException("Nie rozpoznano interwału");
        }

        /// <summary>
        /// Zwraca maksymalna ilość dni przypadających na zadany interwał
        /// </summary>
        /// <param name="intervalData">Interwał</param>
        /// <returns>maksymalna ilość dni przypadających na zadany interwał</returns>
        /// <exception cref="System.ArgumentException">Wyjątek rzucany jeżeli nie rozpoznano interwału</exception>
        public static int GetMaxDayCountForInterval(this IntervalData intervalData)
        {
            if (intervalData.Equals(IntervalTick) || intervalData.Equals(Interval1M) || intervalData.Equals(Interval5M))
            {
                return 30;
            }
            else if (intervalData.Equals(Interval10M) || intervalData.Equals(Interval15M) || intervalData.Equals(Interval20M) || intervalData.Equals(Interval30M))
            {
                return 90;
            }
            else if (intervalData.Equals(IntervalHour))
            {
                return 180;
            }
            else if (intervalData.Equals(IntervalDay) || intervalData.Equals(IntervalWeek))
            {
                // Number of days since 1990-01-01. It depends on today's date, so the value grows
                // each day.
                return (int)(DateTime.Today - new DateTime(1990, 1, 1)).TotalDays; // maksymalny sensowny okres
            }

            throw new ArgumentException("Nie rozpoznano interwału");
        }

        /// <summary>
        /// Zwraca maksymalna ilość rekordów przypadających na zadany interwał
        /// </summary>
        /// <param name="intervalData">Interwał</param>
        /// <returns>maksymalna ilość rekordów przypadających na zadany interwał</returns>
        /// <exception cref="System.ArgumentException">Wyjątek rzucany jeżeli nie rozpoznano interwału</exception>
        public static int GetMaxRecordsCountForInterval(this IntervalData intervalData)
        {
            if (intervalData.Equals(IntervalTick))
            {
                // About 30 days × 86400 s at one tick every 50 s, so 51,840 rounded down to
                // 50,000.
                return 50000; // 30 dni * 24h * 60m * 60s / 50s ~ 50k
            }
            else if (intervalData.Equals(Interval1M) || intervalData.Equals(Interval5M) || intervalData.Equals(Interval10M) || intervalData.Equals(Interval15M) || intervalData.Equals(Interval20M) || intervalData.Equals(Interval30M) || intervalData.Equals(IntervalHour) || intervalData.Equals(IntervalDay) || intervalData.Equals(IntervalWeek))
            {
                return int.MaxValue;
            }
            throw new ArgumentException("Nie rozpoznano interwału");
        }

        #endregion
    }
}
