// Stand-in of the crash-log mail server: one client connection. TLS first, then the SMTP commands
// a mail client sends: EHLO/HELO, AUTH PLAIN or LOGIN (checked against the sink's account), MAIL
// FROM, RCPT TO, DATA (dot-unstuffed up to the lone "."), RSET, NOOP, QUIT.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace Servers.Smtp
{
    public class SmtpSession
    {
        readonly TcpClient _client;
        readonly SmtpSink _sink;
        StreamReader _reader;
        StreamWriter _writer;
        bool _authenticated;
        SmtpMail _mail;

        public SmtpSession(TcpClient client, SmtpSink sink)
        {
            _client = client;
            _sink = sink;
        }

        public void Run()
        {
            try
            {
                using var stream = new SslStream(_client.GetStream(), false);
                stream.AuthenticateAsServer(_sink.Certificate);
                // Latin-1 keeps each byte of the message as one char.
                _reader = new StreamReader(stream, Encoding.Latin1);
                _writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
                _writer.WriteLine("220 127.0.0.1 ESMTP");
                string line;
                while ((line = _reader.ReadLine()) != null && Handle(line))
                {
                }
            }
            catch (Exception)
            {
            }
            _client.Close();
        }

        // False ends the session.
        bool Handle(string line)
        {
            string[] parts = line.Split(' ', 2);
            string verb = parts[0].ToUpperInvariant();
            string argument = parts.Length > 1 ? parts[1] : "";
            switch (verb)
            {
                case "EHLO":
                    _writer.WriteLine("250-127.0.0.1");
                    _writer.WriteLine("250 AUTH PLAIN LOGIN");
                    break;
                case "HELO":
                case "NOOP":
                    _writer.WriteLine("250 OK");
                    break;
                // AUTH runs again even after a successful one, and a failed retry clears the
                // earlier login. A standard SMTP server refuses any AUTH after a successful one
                // with 503.
                case "AUTH":
                    _authenticated = Authenticate(argument);
                    _writer.WriteLine(_authenticated ? "235 2.7.0 Authentication successful" : "535 5.7.8 Authentication credentials invalid");
                    break;
                case "MAIL" when !_authenticated:
                    _writer.WriteLine("530 5.7.0 Authentication required");
                    break;
                // A second MAIL FROM drops the open transaction and starts a new one. A standard
                // SMTP server answers a MAIL inside an open transaction with 503.
                case "MAIL" when argument.StartsWith("FROM:", StringComparison.OrdinalIgnoreCase):
                    _mail = new SmtpMail { From = Address(argument) };
                    _writer.WriteLine("250 OK");
                    break;
                case "RCPT" when _mail != null && argument.StartsWith("TO:", StringComparison.OrdinalIgnoreCase):
                    _mail.To.Add(Address(argument));
                    _writer.WriteLine("250 OK");
                    break;
                case "DATA" when _mail != null && _mail.To.Count > 0:
                    _writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                    if (!ReadData())
                    {
                        return false;
                    }
                    _writer.WriteLine("250 OK");
                    break;
                case "RSET":
                    _mail = null;
                    _writer.WriteLine("250 OK");
                    break;
                case "QUIT":
                    _writer.WriteLine("221 Bye");
                    return false;
                // A MAIL without FROM: or a RCPT without TO: gets 503 here. A standard SMTP server
                // answers such a syntax error with 501.
                case "MAIL":
                case "RCPT":
                case "DATA":
                    _writer.WriteLine("503 5.5.1 Bad sequence of commands");
                    break;
                default:
                    _writer.WriteLine("502 5.5.2 Command not implemented");
                    break;
            }
            return true;
        }

        // "PLAIN [response]" or "LOGIN [user]"; a part not given on the line is asked for.
        bool Authenticate(string argument)
        {
            string[] parts = argument.Split(' ', 2);
            string initial = parts.Length > 1 ? parts[1] : null;
            switch (parts[0].ToUpperInvariant())
            {
                case "PLAIN":
                    // authzid NUL authcid NUL password
                    string[] fields = Decode(initial ?? Ask("")).Split('\0');
                    return fields.Length == 3 && fields[1] == _sink.User && fields[2] == _sink.Password;
                case "LOGIN":
                    string user = Decode(initial ?? Ask("VXNlcm5hbWU6"));
                    // The password is asked for even after a wrong user name.
                    return user == _sink.User & Decode(Ask("UGFzc3dvcmQ6")) == _sink.Password;
                default:
                    return false;
            }
        }

        /// <summary>
        /// A client's "*" cancel is decoded like any other answer and fails with 535. A standard
        /// SMTP server answers the cancel with 501.
        /// </summary>
        string Ask(string challenge)
        {
            _writer.WriteLine("334 " + challenge);
            return _reader.ReadLine() ?? "";
        }

        static string Decode(string base64)
        {
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
            }
            catch (FormatException)
            {
                return "";
            }
        }

        // "FROM:<a@b> SIZE=1" -> "a@b"
        static string Address(string argument)
        {
            int start = argument.IndexOf('<'), end = argument.IndexOf('>');
            return start >= 0 && end > start ? argument.Substring(start + 1, end - start - 1) : argument.Substring(argument.IndexOf(':') + 1).Trim();
        }

        // False when the connection ends before the lone ".": nothing is kept then.
        bool ReadData()
        {
            var data = new StringBuilder();
            string line;
            while ((line = _reader.ReadLine()) != null && line != ".")
            {
                data.Append(line.StartsWith('.') ? line.Substring(1) : line).Append("\r\n");
            }
            if (line == null)
            {
                return false;
            }
            _mail.Data = Encoding.Latin1.GetBytes(data.ToString());
            _sink.Store(_mail);
            _mail = null;
            return true;
        }
    }
}
