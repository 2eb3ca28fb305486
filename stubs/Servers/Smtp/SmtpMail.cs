// Stand-in of the crash-log mail server: one mail it has accepted, with its envelope and the
// message as it came (raw MIME).
using System.Collections.Generic;

namespace Servers.Smtp
{
    public class SmtpMail
    {
        public string From { get; set; }
        public List<string> To { get; } = new List<string>();
        public byte[] Data { get; set; }
    }
}
