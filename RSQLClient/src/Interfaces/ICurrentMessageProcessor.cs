/*
 * Contract for handling received messages, with one method per message kind, each given that
 * message's text in a StringBuilder. ProcessCA instead takes raw bytes, and
 * ProcessMessageCompleted takes no data at all.
 */
using System.Text;

namespace RSQLClient.Interfaces
{
    internal interface ICurrentMessageProcessor
    {
        /// <summary>
        /// Every text handler has the same signature and differs only by the message code in its
        /// name.
        /// </summary>
        void Process0L(StringBuilder message);

        void ProcessAH(StringBuilder message);

        void ProcessCS(StringBuilder message);

        void ProcessES(StringBuilder message);

        void ProcessHE(StringBuilder message);

        void ProcessHS(StringBuilder message);

        void ProcessHY(StringBuilder message);

        void ProcessIP(StringBuilder message);

        void ProcessKN(StringBuilder message);

        void ProcessKO(StringBuilder message);

        void ProcessLB(StringBuilder message);

        void ProcessLE(StringBuilder message);

        void ProcessLO(StringBuilder message);

        void ProcessLS(StringBuilder message);

        void ProcessM8(StringBuilder message);

        void ProcessMI(StringBuilder message);

        void ProcessMM(StringBuilder message);

        void ProcessO2(StringBuilder message);

        void ProcessOC(StringBuilder message);

        void ProcessOD(StringBuilder message);

        void ProcessOF(StringBuilder message);

        void ProcessS2(StringBuilder message);

        void ProcessSG(StringBuilder message);

        void ProcessSS(StringBuilder message);

        void ProcessST(StringBuilder message);

        void ProcessSW(StringBuilder message);

        void ProcessTI(StringBuilder message);

        void ProcessT2(StringBuilder message);

        void ProcessT3(StringBuilder message);

        void ProcessTR(StringBuilder message);

        /// <summary>
        /// Carries no message content; an implementer must rely on state kept from earlier Process
        /// calls.
        /// </summary>
        void ProcessMessageCompleted();
        /// <summary>
        /// The explicit dataLength means only that many leading bytes are data; the array may be
        /// longer.
        /// </summary>
        void ProcessCA(byte[] bytes, int dataLength);
    }
}
