// Stand-in of the trading (Tallelio) server: writes and reads the wire form of a message:
// tag=value fields ended by SOH, header 8/9/35/34/49/52/56, checksum 10 (byte sum mod 256, three
// digits); length-prefixed fields carry ISO-8859-2 bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Servers.Tallelio
{
    public static class FixCodec
    {
        public const char Soh = '\u0001';

        public static readonly Encoding Latin2 = CodePagesEncodingProvider.Instance.GetEncoding(28592);

        // Fields the client reads length-prefixed (TallelioDataParser's encoded tags).
        public static readonly HashSet<int> EncodedOutbound = new HashSet<int> { 355, 359, 1402, 1404, 10016, 10019, 10021, 10023, 10025, 10027, 10034, 10545, 10559,
            10587, 10589, 10591, 10593, 10595, 10597, 10599, 10615, 10624, 10626, 10630, 10637, 10639, 10641, 10643, 10649, 10651, 10653, 10655, 10657, 10659,
            10675, 10677, 10680, 10685, 10691, 10695, 10708, 10710, 10714 };

        // Fields the client writes length-prefixed (AddFixValueEncoded).
        static readonly HashSet<int> _encodedInbound = new HashSet<int> { 355, 1402, 10016, 10019, 10021, 10023, 10025, 10027, 10030, 10587, 10626, 10685, 10708, 10710, 10714 };

        public static byte[] Encode(FixMessage message, int sequence, string sender = "MB", string target = "MBC")
        {
            var body = new List<byte>();
            Append(body, 35, message.Type);
            Append(body, 34, sequence.ToString());
            Append(body, 49, sender);
            Append(body, 52, DateTime.UtcNow.ToString("yyyyMMdd-HH:mm:ss"));
            Append(body, 56, target);
            foreach (var field in message.Fields)
            {
                Append(body, field.Key, field.Value);
            }
            var all = new List<byte>(Latin2.GetBytes($"8=FIXT.1.1{Soh}9={body.Count}{Soh}"));
            all.AddRange(body);
            all.AddRange(Latin2.GetBytes($"10={CheckSum(all, all.Count):D3}{Soh}"));
            return all.ToArray();
        }

        public static int CheckSum(IList<byte> bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += bytes[i];
            }
            return sum % 256;
        }

        static void Append(List<byte> bytes, int tag, string value)
        {
            bytes.AddRange(Latin2.GetBytes($"{tag}={value}{Soh}"));
        }

        // The next message whose checksum and header are right; null at the end of the stream.
        // A message that fails either check is dropped.
        public static FixMessage Read(Stream stream, string sender = "MBC", string target = "MB")
        {
            while (true)
            {
                var raw = new List<byte>();
                var fields = new List<KeyValuePair<int, string>>();
                int checkSum = -1;
                while (checkSum < 0)
                {
                    int tagStart = raw.Count;
                    string tagText = ReadUntil(stream, raw, (byte)'=');
                    if (tagText == null)
                    {
                        return null;
                    }
                    int tag = int.TryParse(tagText, out int t) ? t : -1;
                    string value;
                    if (_encodedInbound.Contains(tag) && fields.Count > 0 && fields[fields.Count - 1].Key == tag - 1)
                    {
                        var bytes = new byte[int.Parse(fields[fields.Count - 1].Value)];
                        stream.ReadExactly(bytes);
                        raw.AddRange(bytes);
                        value = Latin2.GetString(bytes);
                        ReadUntil(stream, raw, (byte)Soh);
                    }
                    else
                    {
                        value = ReadUntil(stream, raw, (byte)Soh);
                        if (value == null)
                        {
                            return null;
                        }
                    }
                    if (tag == 10)
                    {
                        checkSum = CheckSum(raw, tagStart) == (int.TryParse(value, out int c) ? c : -1) ? 1 : 0;
                    }
                    else
                    {
                        fields.Add(new KeyValuePair<int, string>(tag, value));
                    }
                }
                var message = Build(fields);
                if (checkSum == 1 && message != null && message.Get(8) == "FIXT.1.1" && message.Get(49) == sender && message.Get(56) == target)
                {
                    return message;
                }
            }
        }

        static FixMessage Build(List<KeyValuePair<int, string>> fields)
        {
            string type = fields.Find(f => f.Key == 35).Value;
            if (type == null)
            {
                return null;
            }
            var message = new FixMessage(type);
            message.Fields.AddRange(fields);
            return message;
        }

        static string ReadUntil(Stream stream, List<byte> raw, byte end)
        {
            var text = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                {
                    return null;
                }
                raw.Add((byte)b);
                if (b == end)
                {
                    return Latin2.GetString(text.ToArray());
                }
                text.Add((byte)b);
            }
        }
    }
}
