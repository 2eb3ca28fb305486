using System.IO;

namespace ElteVex
{
    /// <summary>
    /// An alert that fired, as pushed over RSQL after the AlertEventBase header. Layout,
    /// little-endian (37 bytes):
    ///   int32  AlertUID           id of the alert definition
    ///   int32  EventUID           id of this event
    ///   double DtDateTime         server time, OLE Automation date
    ///   double DtSourceTime       time of the triggering trade, OLE Automation date
    ///   byte   Side               ASCII 'B' (buy side) or 'S'
    ///   double Value              value that triggered the alert
    ///   int32  TransactionNumber  number of the triggering trade
    /// </summary>
    public class AlertEventGenerate : IAlertEvent
    {
        public int AlertUID { get; private set; }
        public int EventUID { get; private set; }
        public double DtDateTime { get; private set; }
        public double DtSourceTime { get; private set; }
        public char Side { get; private set; }
        public double Value { get; private set; }
        public int TransactionNumber { get; private set; }

        public void UnpackData(BinaryReader binary)
        {
            AlertUID = binary.ReadInt32();
            EventUID = binary.ReadInt32();
            DtDateTime = binary.ReadDouble();
            DtSourceTime = binary.ReadDouble();
            Side = (char)binary.ReadByte();
            Value = binary.ReadDouble();
            TransactionNumber = binary.ReadInt32();
        }
    }
}
