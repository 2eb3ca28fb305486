// Stand-in servers: one client connection of the RSQL history server. HI asks for one day of
// intraday candles (or ticks) or for the daily candles up to a day; the answer is HC START, one
// packed H0 body and HC END, computed from MarketState's trades. OP (data operations) is answered
// with version 0: the stand-in market has no corporate actions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Servers.Market;

namespace Servers.Rsql
{
    public class RsqlHistorySession
    {
        readonly RsqlServer _server;
        readonly NetworkStream _stream;

        public RsqlHistorySession(RsqlServer server, TcpClient client)
        {
            _server = server;
            _stream = client.GetStream();
        }

        public void Run()
        {
            byte[] request;
            while ((request = RsqlFraming.ReadRequest(_stream)) != null)
            {
                string[] f = Encoding.Latin1.GetString(request).Split(',');
                if (f[0].StartsWith("HB"))
                {
                    Send(RsqlFraming.Plain("HB", ""));
                }
                else if (f[0] == "HI" && f.Length >= 5)
                {
                    History(f[1], f[2], f[3], int.Parse(f[4], CultureInfo.InvariantCulture));
                }
                else if (f[0] == "OP" && f.Length >= 3)
                {
                    var now = DateTime.Now;
                    Send(RsqlFraming.Plain("OP", RsqlQuoteSession.Fields(f[1], now.ToString("yyyyMMdd"), now.ToString("HH:mm:ss"), "0", "")));
                }
            }
        }

        void History(string isin, string yyMMdd, string market, int interval)
        {
            var day = DateTime.ParseExact(yyMMdd, "yyMMdd", CultureInfo.InvariantCulture);
            var instrument = _server.Market.Find(isin, market);
            var candles = instrument == null ? new List<Candle>()
                : interval >= 1440 ? _server.Market.History(instrument, 1440, day.AddYears(-10), day)
                : _server.Market.History(instrument, interval, day, day);
            string count = candles.Count.ToString(CultureInfo.InvariantCulture), step = interval.ToString(CultureInfo.InvariantCulture);
            if (candles.Count == 0)
            {
                Send(RsqlFraming.Plain("HC", RsqlQuoteSession.Fields(isin, yyMMdd, "Brak danych.", "0", step)));
                return;
            }
            Send(RsqlFraming.Plain("HC", RsqlQuoteSession.Fields(isin, yyMMdd, "START", count, step, "0")));
            Send(RsqlFraming.Packed("H0", Records(candles, interval, instrument.HasLop)));
            Send(RsqlFraming.Plain("HC", RsqlQuoteSession.Fields(isin, yyMMdd, "END", count, step)));
        }

        // Daily: "yyyyMMdd,open,max,min,close,volume,lop\r\n", lop empty but for futures. Intraday:
        // HHmmss and the doubles open, close, max, min, volume, LOP (54 bytes, LOP 0 but for
        // futures); ticks: HHmmss, value, volume, LOP (30 bytes).
        static byte[] Records(List<Candle> candles, int interval, bool lop)
        {
            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            foreach (var c in candles)
            {
                if (interval >= 1440)
                {
                    writer.Write(Encoding.ASCII.GetBytes(string.Join(",", c.Time.ToString("yyyyMMdd"), RsqlFraming.Number(c.Open), RsqlFraming.Number(c.High),
                        RsqlFraming.Number(c.Low), RsqlFraming.Number(c.Close), c.Volume.ToString(CultureInfo.InvariantCulture),
                        lop ? c.Lop.ToString(CultureInfo.InvariantCulture) : "") + "\r\n"));
                    continue;
                }
                writer.Write(Encoding.ASCII.GetBytes(c.Time.ToString("HHmmss")));
                var values = interval == 0 ? new double[] { c.Close, c.Volume, c.Lop } : new double[] { c.Open, c.Close, c.High, c.Low, c.Volume, c.Lop };
                foreach (var value in values)
                {
                    writer.Write(value);
                }
            }
            writer.Flush();
            return output.ToArray();
        }

        void Send(byte[] frame)
        {
            _stream.Write(frame, 0, frame.Length);
        }
    }
}
