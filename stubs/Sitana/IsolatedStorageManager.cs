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
}
