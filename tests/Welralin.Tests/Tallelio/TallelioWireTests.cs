/*
 * Tests TallelioClient's wire handling: CheckSum.Generate over whole and partial byte lists, and
 * how the client's parser treats frames with a bad checksum or a wrong header. The parser test
 * logs a client on, finds its server session, and injects raw encoded order reports through that
 * session. Only a correctly formed frame may reach the client's active orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElteVex;
using EvroMex;
using EvroMex.MessagesSend;
using Servers.Tallelio;
using Xunit;
using static Welralin.Tests.Tallelio.TallelioStandIn;

namespace Welralin.Tests.Tallelio
{
    /// <summary>
    /// Shares the collection's TallelioStandIn so this class uses the same server as the client
    /// tests and never runs alongside them.
    /// </summary>
    [Collection("Tallelio")]
    public class TallelioWireTests
    {
        readonly TallelioStandIn _standIn;

        public TallelioWireTests(TallelioStandIn standIn)
        {
            _standIn = standIn;
        }

        [Fact]
        public void CheckSumIsTheByteSumModulo256OverTheGivenLength()
        {
            // The expected values are computed independently with a LINQ byte sum mod 256, for the
            // full list, for the first 4 bytes, and for a length of 0, which gives 0.
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("8=FIXT.1.1\u00019=5\u000135=0\u0001"));
            Assert.Equal(bytes.Sum(b => b) % 256, CheckSum.Generate(bytes));
            Assert.Equal(bytes.Take(4).Sum(b => b) % 256, CheckSum.Generate(bytes, 4));
            Assert.Equal(0, CheckSum.Generate(bytes, 0));
        }

        // An unsolicited report of an order the client does not know yet.
        static FixMessage Report(string orderId)
        {
            // Builds the report from FIX tag/value pairs for the account that the parser test logs
            // on with, with the order id as the only varying field.
            return new FixMessage("8").Add(37, orderId).Add(150, "I").Add(39, "0").Add(1, "00-22-123456").Add(48, "PLKGHM000017")
                .Add(54, "1").Add(40, "2").Add(38, 1).Add(44, 1.5).Add(75, DateTime.Today).Add(14, 0).Add(151, 1);
        }

        [Fact]
        public void TheParserDropsABadChecksumAndRejectsAWrongHeader()
        {
            var client = new TallelioClient(Guid.NewGuid().ToString(), TargetPlatform.Android);
            client.HostAddress = "127.0.0.1";
            int protocolErrors = 0;
            client.ProtocolError += (s, e) => protocolErrors++;
            bool ready = false;
            client.OutlookNewsHandler += (s, e) => ready |= e.ReceivedNews != null;
            // Logs on as a user other than the one in the client tests, so its server session can
            // be picked out by login.
            client.ConnectToBrokerageAccount(new Logon("anna", "haslo456"));
            Assert.True(WaitFor(() => ready));
            var session = _standIn.Server.Sessions.Single(s => s.User?.Login == "anna");

            // The second to last byte lies inside the trailing checksum digits. It is flipped
            // between '0' and '1', or set to '0', so it always changes.
            byte[] badSum = FixCodec.Encode(Report("9000000001"), 900);
            badSum[badSum.Length - 2] = (byte)(badSum[badSum.Length - 2] == '0' ? '1' : '0');
            session.SendRaw(badSum);
            // The same report with a different target in the header, which the client must reject.
            session.SendRaw(FixCodec.Encode(Report("9000000002"), 901, target: "XX"));
            session.SendRaw(FixCodec.Encode(Report("9000000003"), 902));

            // The null-conditional makes a missing list count as not ready, because null > 0 is
            // false.
            Assert.True(WaitFor(() => client.GetActiveOrdesForAccount("00-22-123456", false)?.Count > 0));
            Assert.Equal("9000000003", client.GetActiveOrdesForAccount("00-22-123456", false).Single().NormetorOrderId.Value);
            // Exactly one protocol error comes from the wrong header; the frame with the bad
            // checksum is dropped without raising one.
            Assert.Equal(1, protocolErrors);
            client.Disconnect();
            client.Dispose();
        }
    }
}
