/*
 * Parses end-of-day history sent as text lines. Each line is an 8-digit year-month-day date, a
 * separator, and six comma-separated numbers ending in "\r\n", which are appended to the History
 * buffer. Every record is stamped at 17:45 of its day. Records not later than the last stored one
 * are skipped, and the expected count is lowered for each.
 */
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Provider;
using System;
using System.Text;

namespace RSQLClient.DataReceivedObjects
{
    class HistoryDataEod : HistoryDataBase
    {
        public HistoryDataEod(Enums.StaticaInterval staticaInterval, IDataReceiver receiver, Symbol symbol)
            : base(staticaInterval, symbol)
        {
            AddOrder(receiver);
        }

        private void CorrentTime(ref DateTime dateToCorrect)
        {
            dateToCorrect = new DateTime(dateToCorrect.Year, dateToCorrect.Month, dateToCorrect.Day, 17, 45, 0);
        }

        /// <summary>
        /// Each byte becomes one char, so only single-byte text is handled. The data is assumed to
        /// be whole lines.
        /// </summary>
        internal override void ProcessHistoryData(byte[] data)
        {
            if (_history == null)
            {
                return;
            }

            int dataLenght = data.Length;
            //czasy muszą wynosić 17:45, więc pominiemy ogólne przeliczanie dat do formatu UTC i użyjemy lokalnego czasu 17:45
            StringBuilder message = new StringBuilder(dataLenght);
            int startIndex = 0;
            DateTime historyDate;

            for (int i = 0; i < dataLenght; i++)
            {
                message.Append((char)data[i]);
            }

            while (startIndex < dataLenght)
            {
                // Advances startIndex past the date and its separator. A skipped line then
                // continues from there.
                historyDate = ParseEodHistoryDate(message, ref startIndex);

                if (_history.Size > 0)
                {
                    DateTime lastDate = _history.LastTime; //Data ostatniego syngału historii

                    // All times are 17:45, so this drops both repeated days and earlier days.
                    if (historyDate <= lastDate)
                    {//Nowa data nie jest większa od ostatniej - zaniedbujemy
                        // Skips the rest of the line by finding its "\n". If there is none, the
                        // loop ends, because the rest of the buffer is an unfinished line.
                        startIndex = message.IndexOf("\n", startIndex);
                        DecreaseRecordCount();
                        if (startIndex == -1)
                        {
                            break;
                        }

                        startIndex += 1;
                        continue;
                    }
                }

                _history.AddTime(historyDate);
                // The field order is open, max, min, value, volume, Lop. Only Lop ends at "\r\n",
                // and the others end at a comma.
                _history.AddOpen(ProcessDouble(message, true, ref startIndex));
                _history.AddMax(ProcessDouble(message, true, ref startIndex));
                _history.AddMin(ProcessDouble(message, true, ref startIndex));
                _history.AddValue(ProcessDouble(message, true, ref startIndex));
                _history.AddVolume(ProcessDouble(message, true, ref startIndex));
                _history.AddLop(ProcessDouble(message, false, ref startIndex));
            }
        }

        /// <summary>
        /// Example: with startIndex 0, digits 0-3 are the year, 4-5 the month, 6-7 the day, and
        /// startIndex becomes 9, past one separator character.
        /// </summary>
        private DateTime ParseEodHistoryDate(StringBuilder message, ref int startIndex)
        {
            int year = StringBuilderParsers.ParseInt32(message, startIndex, 4);
            int month = StringBuilderParsers.ParseInt32(message, startIndex + 4, 2);
            int day = StringBuilderParsers.ParseInt32(message, startIndex + 6, 2);
            startIndex += 9;
            return new DateTime(year, month, day, 17, 45, 0);
        }

        /// <summary>
        /// Parses from startIndex up to the next comma or "\r\n", or to the end of the message if
        /// neither is found. It then moves past the delimiter: 1 for a comma, 2 for "\r\n".
        /// </summary>
        private double ProcessDouble(StringBuilder message, bool findComa, ref int startIndex)
        {
            int endIndex = -1;
            if (findComa)
            {
                endIndex = message.IndexOf(",", startIndex);
            }
            else
            {
                endIndex = message.IndexOf("\r\n", startIndex);
            }

            if (endIndex == -1)
            {
                // When the last field has no "\r\n", startIndex ends up at Length + 2. That is
                // past the end, so the loop in ProcessHistoryData stops.
                endIndex = message.Length;
            }

            double value = StringBuilderParsers.ParseDouble(message, startIndex, endIndex);
            startIndex = endIndex;
            if (findComa)
            {
                startIndex += 1;
                return value;
            }

            startIndex += 2;
            return value;
        }

        protected override string PrepareHistoryPath()
        {
            return HistoryStorageHelper.GetFilenameForHistory(HistoryStorageHelper.EODDateTime, 1440);
        }

        /// <summary>
        /// False when nothing is loaded.
        /// </summary>
        internal bool IsUpToDate(DateTime sessionDate)
        {
            if (_history == null || _history.Size == 0)
            {
                return false;
            }

            DateTime lastDateTime = sessionDate.AddDays(-1); //cofamy o jeden dzień bo na giełdzie świata ostatnim dniem historycznym jest sesja uwznglęniona w tym sygnale danych.
            // Only the date parts are compared. Example: a session date of the 10th needs a last
            // record on the 9th.
            if (_history.LastTime.Date != lastDateTime.Date)
            {
                return false;
            }
            return true;
        }
    }
}
