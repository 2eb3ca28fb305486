// Stand-in of the crash-log mail server (SMTP over TLS from the first byte, as on port 465): on
// 127.0.0.1 and a free port, with a self-signed certificate made at start. It takes mail only
// after AUTH with its one account, and keeps each mail in Mails (and, when a folder is given, as
// <n>.eml there, numbered after the mails already in it); each mail is told on standard error in
// one line: recipients, subject, attachment names and sizes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Servers.Tallelio;

namespace Servers.Smtp
{
    public class SmtpSink
    {
        readonly List<SmtpMail> _mails = new List<SmtpMail>();
        readonly string _folder;
        TcpListener _listener;

        public string User { get; }
        public string Password { get; }
        public X509Certificate2 Certificate { get; private set; }
        public int Port { get; private set; }

        public SmtpSink(string user, string password, string folder = null)
        {
            User = user;
            Password = password;
            _folder = folder;
        }

        public List<SmtpMail> Mails
        {
            get { lock (_mails) { return new List<SmtpMail>(_mails); } }
        }

        public void Start()
        {
            Certificate = TallelioServer.CreateCertificate();
            _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
        }

        public void Store(SmtpMail mail)
        {
            lock (_mails)
            {
                _mails.Add(mail);
                if (_folder != null)
                {
                    Directory.CreateDirectory(_folder);
                    File.WriteAllBytes(Path.Combine(_folder, Directory.GetFiles(_folder, "*.eml").Length + 1 + ".eml"), mail.Data);
                }
            }
            MimeMessage message = MimeMessage.Load(new MemoryStream(mail.Data));
            var attachments = message.Attachments.OfType<MimePart>().Select(part =>
            {
                var content = new MemoryStream();
                part.Content.DecodeTo(content);
                return part.FileName + " (" + content.Length + " B)";
            });
            Console.Error.WriteLine("mail to {0}: \"{1}\", attachments: {2}", string.Join(", ", mail.To), message.Subject, string.Join(", ", attachments));
        }

        async Task AcceptLoop()
        {
            var listener = _listener;
            try
            {
                while (true)
                {
                    var session = new SmtpSession(await listener.AcceptTcpClientAsync(), this);
                    _ = Task.Run(session.Run);
                }
            }
            catch (Exception)
            {
                // Stop ends the loop.
            }
        }
    }
}
