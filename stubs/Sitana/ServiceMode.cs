// Stand-in for the Sitana framework's diagnostics (Sitana.Framework.Diagnostics): ConsoleEx,
// PerformanceProfiler and the service-mode log.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Sitana.Framework.IO;

namespace Sitana.Framework.Diagnostics
{
    /// <summary>
    /// The service log: while Enabled, lines written to an enabled group are appended to the file
    /// <see cref="LogFile"/> in the app's storage; LoadLog returns it.
    /// </summary>
    public static class ServiceMode
    {
        public const string LogFile = "ServiceMode.log";

        private static readonly List<bool> _groups = new List<bool>();
        private static readonly List<string> _names = new List<string>();

        public static bool Enabled;

        public static int RegisterGroup(string name, bool enabled)
        {
            lock (_groups)
            {
                _groups.Add(enabled);
                _names.Add(name);
                return _groups.Count - 1;
            }
        }

        public static void WriteLine(int group, string text)
        {
            lock (_groups)
            {
                if (!Enabled || !_groups[group])
                    return;

                using (var storage = new IsolatedStorageManager())
                using (Stream stream = storage.OpenFile(LogFile, OpenFileMode.CreateOrOpen))
                using (var writer = new StreamWriter(stream))
                {
                    stream.Seek(0, SeekOrigin.End);
                    writer.WriteLine("{0} [{1}] {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), _names[group], text);
                }
            }
        }

        /// <summary>The whole log ("" if nothing was written); the flag is not used by this stand-in.</summary>
        public static string LoadLog(bool all)
        {
            lock (_groups)
            {
                using (var storage = new IsolatedStorageManager())
                {
                    if (!storage.FileExists(LogFile))
                        return string.Empty;
                    using (var reader = new StreamReader(storage.OpenFile(LogFile, OpenFileMode.Read)))
                        return reader.ReadToEnd();
                }
            }
        }
    }
}
