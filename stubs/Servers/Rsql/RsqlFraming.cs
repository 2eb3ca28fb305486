// Stand-in servers: the framing of the RSQL quote and history servers, as the client's DataParser
// reads it (class byte, 5 or 7 length digits, 2-byte type, body), and the client's "%04d"+text
// requests.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Servers.Rsql
{
    public static class RsqlFraming
    {
        static RsqlFraming()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        // AH, 0L and KO bodies are CP1250; the client reads the others byte by byte as chars.
        public static Encoding Cp1250 => Encoding.GetEncoding(1250);

        public static byte[] Text(string type, string body)
        {
            return (type == "AH" || type == "0L" || type == "KO" ? Cp1250 : Encoding.Latin1).GetBytes(body);
        }

        // Class '1': the length counts the type and the body.
        public static byte[] Plain(string type, byte[] body)
        {
            return Concat(Header('1', 2 + body.Length, 5), Encoding.ASCII.GetBytes(type), body);
        }

        public static byte[] Plain(string type, string body)
        {
            return Plain(type, Text(type, body));
        }

        // Class '2': one message, type and body packed together; the length is the packed size.
        public static byte[] Single(string type, string body)
        {
            byte[] packed = Zlib(Concat(Encoding.ASCII.GetBytes(type), Text(type, body)));
            return Concat(Header('2', packed.Length, 5), packed);
        }

        // Class '3': complete framed messages packed together.
        public static byte[] Many(params byte[][] messages)
        {
            byte[] packed = Zlib(Concat(messages));
            return Concat(Header('3', packed.Length, 5), packed);
        }

        // Classes '4' and '5': a plain type and a packed body; '5' when the length needs 7 digits.
        public static byte[] Packed(string type, byte[] body)
        {
            byte[] packed = Zlib(body);
            int length = 2 + packed.Length;
            return length > 99999
                ? Concat(Header('5', length, 7), Encoding.ASCII.GetBytes(type), packed)
                : Concat(Header('4', length, 5), Encoding.ASCII.GetBytes(type), packed);
        }

        public static byte[] Zlib(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zlib = new ZLibStream(output, CompressionLevel.Optimal, true))
                {
                    zlib.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        // One client request: 4 length digits, then that many bytes; null at the end of the stream.
        public static byte[] ReadRequest(Stream stream)
        {
            byte[] header = ReadExactly(stream, 4);
            if (header == null)
            {
                return null;
            }
            int length = int.Parse(Encoding.ASCII.GetString(header), CultureInfo.InvariantCulture);
            return length == 0 ? new byte[0] : ReadExactly(stream, length);
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }

        public static string Number(double value)
        {
            return value.ToString("0.##########", CultureInfo.InvariantCulture);
        }

        static byte[] Header(char messageClass, int length, int digits)
        {
            return Encoding.ASCII.GetBytes(messageClass + length.ToString(new string('0', digits), CultureInfo.InvariantCulture));
        }

        static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
    }
}
