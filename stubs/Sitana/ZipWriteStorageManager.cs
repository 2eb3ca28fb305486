// Stand-in for the Sitana framework's storage classes (Sitana.Framework.IO): the app's private
// storage on a real folder, and zip archives read or written through the same interface.
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Enumeration;
using System.Linq;
using System.Reflection;

namespace Sitana.Framework.IO
{
    /// <summary>Writes files into a new zip archive; Dispose finishes the archive (the stream stays open).</summary>
    public class ZipWriteStorageManager : StorageManager
    {
        private readonly ZipArchive _archive;
        private readonly CompressionLevel _level;

        public ZipWriteStorageManager(Stream stream, CompressionLevel level)
        {
            _archive = new ZipArchive(stream, ZipArchiveMode.Create, true);
            _level = level;
        }

        public override Stream OpenFile(string path, OpenFileMode mode)
        {
            if (mode == OpenFileMode.Read || mode == OpenFileMode.ReadOnly)
                throw new NotSupportedException("The archive is write-only.");

            return _archive.CreateEntry(Normalize(path), _level).Open();
        }

        public override void Dispose() => _archive.Dispose();
    }
}
