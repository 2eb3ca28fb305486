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
    /// <summary>Reads files out of a zip archive held in a stream.</summary>
    public class ZipReadStorageManager : StorageManager
    {
        private readonly ZipArchive _archive;

        public ZipReadStorageManager(Stream stream)
        {
            _archive = new ZipArchive(stream, ZipArchiveMode.Read);
        }

        public override bool DirectoryExists(string path)
        {
            string prefix = Normalize(path).TrimEnd('/') + "/";
            return _archive.Entries.Any(e => Normalize(e.FullName).StartsWith(prefix, StringComparison.Ordinal));
        }

        public override bool FileExists(string path) => _archive.GetEntry(Normalize(path)) != null;

        public override string[] GetFileNames(string pattern)
        {
            string folder = Path.GetDirectoryName(Normalize(pattern))?.Replace('\\', '/') ?? string.Empty;
            string mask = Path.GetFileName(pattern);

            return _archive.Entries
                .Select(e => Normalize(e.FullName))
                .Where(n => n.Length > 0 && !n.EndsWith("/", StringComparison.Ordinal)
                            && (Path.GetDirectoryName(n)?.Replace('\\', '/') ?? string.Empty) == folder
                            && FileSystemName.MatchesSimpleExpression(mask, Path.GetFileName(n)))
                .Select(Path.GetFileName)
                .ToArray();
        }

        public override Stream OpenFile(string path, OpenFileMode mode)
        {
            if (mode != OpenFileMode.Read && mode != OpenFileMode.ReadOnly)
                throw new NotSupportedException("The archive is read-only.");

            ZipArchiveEntry entry = _archive.GetEntry(Normalize(path)) ?? throw new FileNotFoundException(path);
            var copy = new MemoryStream();
            using (Stream s = entry.Open())
                s.CopyTo(copy);
            copy.Position = 0;
            return copy;
        }

        public override void Dispose() => _archive.Dispose();
    }
}
