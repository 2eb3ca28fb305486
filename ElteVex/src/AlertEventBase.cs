using System.IO;

namespace ElteVex
{
    /// <summary>
    /// Header of an RSQL "CA" message. Layout of the CA body, little-endian as BinaryReader reads
    /// it (the stand-in server writes the same):
    ///   byte 0         skipped by the caller (the server sends ',')
    ///   byte  kind     1 = alert fired (AlertEventGenerate follows), 2 = alert definitions changed
    /// then for kind 1 the AlertEventGenerate fields (see there).
    /// </summary>
    public class AlertEventBase
    {
        public const byte KindGenerate = 1;
        public const byte KindCloudInfo = 2;

        public byte Kind { get; private set; }

        public bool IsGenerate => Kind == KindGenerate;

        public bool IsCloudInfo => Kind == KindCloudInfo;

        public AlertEventBase(BinaryReader binary)
        {
            Kind = binary.ReadByte();
        }
    }
}
