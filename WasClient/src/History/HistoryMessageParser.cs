/*
 * Converts history identifiers and server history payloads into aggregator input. HeaderToId and
 * FilenameToId build an IdData, from a colon-separated header or from a directory and file name
 * pair. ParseHistoryData deserializes a JSON array of records and sizes the output lists from the
 * first record. It then hands them to the tick loop or the aggregate loop, each of which appends
 * one entry per record to the lists it fills. The first record alone decides which lists exist and
 * which loop runs, so later records lacking one of those fields throw a JsonException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ElteVex.Provider;
using ElteVex.Provider.Aggregator;
using ElteVex.Proxy.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using WasClient.Common;

namespace WasClient.History
{
    /// <summary>
    /// Konwerter z danych serwera do postaci aggregatora/cache - nie jest kosztowne więc będzie robione za każdym razem
    /// </summary>
    internal static class HistoryMessageParser
    {
        /// <summary>
        /// Zamiana nagłówka na Id
        /// </summary>
        public static IdData HeaderToId(string header)
        {
            // The expected shape is MARKET:ISIN:INTERVAL with an optional fourth yyyyMMdd part.
            // For example, "M:I:5" gives Market M, Isin I, Interval 5 and Date null.
            string[] splitted = header.Split(':');

            // Fewer than three parts throws. Only exactly four parts produce a Date, so five or
            // more parts leave Date null.
            if (splitted.Length < 3)
                throw new ArgumentException("Niepoprawne Id: " + header, nameof(header));

            // EOD maps to 1440 minutes (24 × 60). Any other interval goes through int.Parse, which
            // throws FormatException on non-numeric text. The date part is cut at fixed offsets,
            // so a part shorter than eight characters makes Substring throw.
            var result = new IdData
            {
                Market = splitted[0],
                Isin = splitted[1],
                Interval = splitted[2] == "EOD" ? 1440 : int.Parse(splitted[2]),
                Date = splitted.Length == 4
                ? new DateTime(int.Parse(splitted[3].Substring(0, 4)), int.Parse(splitted[3].Substring(4, 2)), int.Parse(splitted[3].Substring(6, 2)))
                : (DateTime?)null
            };

            return result;
        }

        /// <summary>
        /// Zamiana nagłówka pliku na Id
        /// </summary>
        public static IdData FilenameToId(string directory, string fileName)
        {
            // The directory's last path component is ISIN_MARKET, the reverse of the header order,
            // and the file name is DATE_INTERVAL. A directory ending in "I_M" with file "EOD_1440"
            // gives Isin I, Market M, Interval 1440 and Date null.
            string[] directories = Path.GetFileName(directory).Split('_');
            string[] splitted = fileName.Split('_');

            if (directories.Length < 2)
                throw new ArgumentException("Niepoprawne Id: " + directory, nameof(directory));

            if (splitted.Length < 2)
                throw new ArgumentException("Niepoprawne Id: " + fileName, nameof(fileName));

            var result = new IdData
            {
                Market = directories[1],
                Isin = directories[0],
                Interval = int.Parse(splitted[1]),
                Date = null
            };

            // Unlike HeaderToId, EOD here does not set the interval. It only leaves Date null, and
            // the interval always comes from the second part.
            if (splitted[0] != "EOD")
            {
                DateTime date;

                // A malformed date, such as one with month 13, fails TryParseExact and throws
                // instead of silently leaving Date null.
                if (DateTime.TryParseExact(splitted[0], "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out date))
                    result.Date = date;
                else
                    throw new ArgumentException("Niepoprawna data nazwy pliku: " + fileName, nameof(fileName));
            }

            return result;
        }

        /// <summary>
        /// Parsowanie danych historycznych otrzymanych od serwera
        /// </summary>
        /// <param name="message">Wiadomość z serwera z danymi</param>
        /// <returns>Parametry dla aggregatora z danymi</returns>
        public static AggregatorParams ParseHistoryData(IdData symbol, string message)
        {
            // The message must be a JSON array. Each element becomes one record, in server order,
            // and both loops keep that order.
            JArray history = JArray.Parse(message);
            var historyData = new List<IntermediateHistoryData>(history.Count);

            for (int i = 0; i < history.Count; i++)
            {
                historyData.Add(history[i].ToObject<IntermediateHistoryData>());
            }

            // An empty array returns null rather than an empty params object, so callers must
            // handle null.
            if (historyData.Count == 0)
                return null;

            // Lists left null here are skipped by both loops, so a series the first record lacks
            // is dropped for the whole batch.
            IntermediateHistoryData first = historyData[0];

            // tworzymy na zapas tablice pełne już w konstruktorze
            var result = new AggregatorParams
            {
                Times = new List<DateTime>(historyData.Count),
                Values = first.HasValueSeries ? new List<double>(historyData.Count) : null,
                Volumes = first.HasVolumeSeries ? new List<double>(historyData.Count) : null,
                Lops = first.HasLopSeries ? new List<double>(historyData.Count) : null,
                Opens = first.HasOpenSeries ? new List<double>(historyData.Count) : null,
                Mins = first.HasMinSeries ? new List<double>(historyData.Count) : null,
                Maxs = first.HasMaxSeries ? new List<double>(historyData.Count) : null,
                OutputIntervalData = HistoryDefines.IdDataToIntervalData(symbol)
            };

            if (first.IsAggregateEntry)
            {
                ProcessAggregateRecord(historyData, result);
            }
            else
            {
                ProcessTickRecord(historyData, result);
            }

            return result;
        }

        /// <summary>
        /// Przetwarzanie rekordu historycznego dla transakcji
        /// </summary>
        private static void ProcessTickRecord(List<IntermediateHistoryData> historyData, AggregatorParams data)
        {
            // Times always exists here, so every record needs t. Values, Volumes and Lops are
            // filled only when created from the first record.
            for (int i = 0; i < historyData.Count; i++)
            {
                if (data.Times != null)
                {
                    if (!historyData[i].t.HasValue)
                        throw new JsonException("błąd parsowania czasu");

                    // Times are converted to local time before the uniqueness check below, so the
                    // comparison runs on local values.
                    DateTime t = historyData[i].t.Value.ToLocalTime();

                    // A tick not later than the last stored time is placed 1 ms after it so that
                    // Times stays unique. Three ticks at 10:00:00.000 become .000, .001 and .002.
                    if (data.Times.Count > 0 && data.Times.Last() >= t)
                    {
                        t = data.Times.Last().AddMilliseconds(1);
                    }

                    data.Times.Add(t);
                }

                if (data.Values != null)
                {
                    if (!historyData[i].p.HasValue)
                        throw new JsonException("błąd parsowania wartości");

                    data.Values.Add(historyData[i].p.Value);
                }

                // Volume prefers v and falls back to u. A record with neither throws.
                if (data.Volumes != null)
                {
                    if (historyData[i].v.HasValue)
                    {
                        data.Volumes.Add(historyData[i].v.Value);
                    }
                    else if (historyData[i].u.HasValue)
                    {
                        data.Volumes.Add(historyData[i].u.Value);
                    }
                    else
                    {
                        throw new JsonException("błąd parsowania wolumenu");
                    }
                }

                if (data.Lops != null)
                {
                    if (!historyData[i].i.HasValue)
                        throw new JsonException("błąd parsowania lop");

                    data.Lops.Add(historyData[i].i.Value);
                }
            }
        }

        /// <summary>
        /// Przetwarzanie rekordu historycznego dla agregatu
        /// </summary>
        private static void ProcessAggregateRecord(List<IntermediateHistoryData> historyData, AggregatorParams data)
        {
            // One record per bar. Volume comes from l, else e; o, m and x go to Opens, Mins and
            // Maxs; the close c goes to Values.
            for (int i = 0; i < historyData.Count; i++)
            {
                if (data.Times != null)
                {
                    if (!historyData[i].t.HasValue)
                        throw new JsonException("błąd parsowania czasu");

                    // Unlike the tick loop, bar times are not shifted, so equal timestamps are
                    // kept as sent.
                    data.Times.Add(historyData[i].t.Value.ToLocalTime());
                }

                if (data.Volumes != null)
                {
                    if (historyData[i].l.HasValue)
                    {
                        data.Volumes.Add(historyData[i].l.Value);
                    }
                    else if (historyData[i].e.HasValue)
                    {
                        data.Volumes.Add(historyData[i].e.Value);
                    }
                    else
                    {
                        throw new JsonException("błąd parsowania wolumenu");
                    }
                }

                if (data.Opens != null)
                {
                    if (!historyData[i].o.HasValue)
                        throw new JsonException("błąd parsowania otwarcia");

                    data.Opens.Add(historyData[i].o.Value);
                }

                if (data.Mins != null)
                {
                    if (!historyData[i].m.HasValue)
                        throw new JsonException("błąd parsowania minima");

                    data.Mins.Add(historyData[i].m.Value);
                }

                if (data.Maxs != null)
                {
                    if (!historyData[i].x.HasValue)
                        throw new JsonException("błąd parsowania maksima");

                    data.Maxs.Add(historyData[i].x.Value);
                }

                if (data.Values != null)
                {
                    if (!historyData[i].c.HasValue)
                        throw new JsonException("błąd parsowania zamknięcia");

                    data.Values.Add(historyData[i].c.Value);
                }
            }
        }
    }
}
