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
    public enum OpenFileMode
    {
        Read,
        ReadOnly,
        Write,
        Create,
        CreateOrOpen
    }

    /// <summary>File access with paths relative to the storage root ('/' or '\' separators).</summary>
    public abstract class StorageManager : IDisposable
    {
        public virtual void CreateDirectory(string path) => throw new NotSupportedException();
        public virtual void DeleteDirectory(string path) => throw new NotSupportedException();
        public virtual void DeleteFile(string path) => throw new NotSupportedException();
        public virtual void MoveFile(string from, string to) => throw new NotSupportedException();
        public virtual bool DirectoryExists(string path) => throw new NotSupportedException();
        public virtual bool FileExists(string path) => throw new NotSupportedException();

        /// <summary>Bare names of the files matching "folder/mask" (mask with * and ?).</summary>
        public virtual string[] GetFileNames(string pattern) => throw new NotSupportedException();

        public abstract Stream OpenFile(string path, OpenFileMode mode);

        public virtual void Dispose() { }

        protected static string Normalize(string path) => path.Replace('\\', '/').TrimStart('/');
    }

    /// <summary>The app's private storage, kept in the folder <see cref="RootFolder"/>.</summary>
    public class IsolatedStorageManager : StorageManager
    {
        private static string _rootFolder;

        /// <summary>
        /// Storage folder of the running app; settable by the host or a test. Default: "Welralin"
        /// under the user's local application data, or under the temp folder if there is none.
        /// </summary>
        public static string RootFolder
        {
            get
            {
                if (_rootFolder == null)
                {
                    string data = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    _rootFolder = Path.Combine(string.IsNullOrEmpty(data) ? Path.GetTempPath() : data, "Welralin", "Storage");
                }
                return _rootFolder;
            }
            set { _rootFolder = value; }
        }

        private static string Full(string path) => Path.Combine(RootFolder, Normalize(path));

        public override void CreateDirectory(string path) => Directory.CreateDirectory(Full(path));

        public override void DeleteDirectory(string path) => Directory.Delete(Full(path));

        public override void DeleteFile(string path) => File.Delete(Full(path));

        public override void MoveFile(string from, string to) => File.Move(Full(from), Full(to));

        public override bool DirectoryExists(string path) => Directory.Exists(Full(path));

        public override bool FileExists(string path) => File.Exists(Full(path));

        public override string[] GetFileNames(string pattern)
        {
            string folder = Full(Path.GetDirectoryName(Normalize(pattern)) ?? string.Empty);
            if (!Directory.Exists(folder))
                return new string[0];

            return Directory.GetFiles(folder, Path.GetFileName(pattern)).Select(Path.GetFileName).ToArray();
        }

        public override Stream OpenFile(string path, OpenFileMode mode)
        {
            string full = Full(path);
            if (mode == OpenFileMode.Read || mode == OpenFileMode.ReadOnly)
                return new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.Read);

            Directory.CreateDirectory(Path.GetDirectoryName(full));
            switch (mode)
            {
                case OpenFileMode.Write:
                    return new FileStream(full, FileMode.Create, FileAccess.Write);
                case OpenFileMode.Create:
                    return new FileStream(full, FileMode.Create, FileAccess.ReadWrite);
                default:
                    return new FileStream(full, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            }
        }
    }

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

    /// <summary>
    /// How the non-UI part (AppDictionary, ColorsManager) opens files under the content root.
    /// <see cref="Opener"/> can be set by the host or the content loader; by default it uses
    /// Sitana.Framework.Content.ContentLoader.Current.Open (which resolves [BRAND]/[VERSION]) once
    /// that loader exists, else it reads from "Content" beside the program.
    /// </summary>
    public static class ContentFiles
    {
        public static Func<string, Stream> Opener { get; set; }

        public static Stream Open(string path)
        {
            if (Opener != null)
                return Opener(path);

            Type loader = Type.GetType("Sitana.Framework.Content.ContentLoader, Sitana.Framework.Ui");
            object current = loader?.GetProperty("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (current != null)
            {
                try
                {
                    return (Stream)loader.GetMethod("Open", new[] { typeof(string) }).Invoke(current, new object[] { path });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Content", path));
        }
    }
}
