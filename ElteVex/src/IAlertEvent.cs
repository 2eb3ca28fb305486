/*
 * Alert events fill themselves by reading their data from a BinaryReader.
 */
namespace ElteVex
{
    using System.IO;

    public interface IAlertEvent
    {
        void UnpackData(BinaryReader binary);
    }
}
