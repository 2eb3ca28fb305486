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
}
