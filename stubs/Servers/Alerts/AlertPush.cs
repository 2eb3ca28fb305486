// Stand-in servers: the binary bodies of the CA messages that the alerts cloud stand-in sends on
// the RSQL quote connection, in the layout of ElteVex AlertEventBase / AlertEventGenerate.
// The client skips the body's first byte (',').
using System;
using System.IO;

namespace Servers.Alerts
{
    public static class AlertPush
    {
        // Kind 1 (alert fired): int32 alert id, int32 event id, double server time and double
        // trade time (OLE Automation dates), byte side 'B'/'S', double value, int32 trade number.
        public static byte[] Generated(int eventId, int alertId, char side, double value, int transactionNo, DateTime sent, DateTime source)
        {
            return Body(w =>
            {
                w.Write((byte)1);
                w.Write(alertId);
                w.Write(eventId);
                w.Write(sent.ToOADate());
                w.Write(source.ToOADate());
                w.Write((byte)side);
                w.Write(value);
                w.Write(transactionNo);
            });
        }

        // Kind 2: the user's alert definitions changed.
        public static byte[] DefinitionsChanged()
        {
            return Body(w => w.Write((byte)2));
        }

        static byte[] Body(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)',');
                write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
