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
    /// <summary>Debug output; goes to standard error so standard output stays the app's screen.</summary>
    public static class ConsoleEx
    {
        public static void WriteLine(string text) => Console.Error.WriteLine(text);

        public static void WriteLine(string format, params object[] args) => Console.Error.WriteLine(format, args);
    }
}
