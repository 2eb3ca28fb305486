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
    /// <summary>Accumulated time per numbered counter.</summary>
    public class PerformanceProfiler
    {
        private readonly Dictionary<int, Stopwatch> _counters = new Dictionary<int, Stopwatch>();

        public void BeginCounter(int id)
        {
            lock (_counters)
            {
                if (!_counters.TryGetValue(id, out Stopwatch watch))
                    _counters[id] = watch = new Stopwatch();
                watch.Start();
            }
        }

        public void EndCounter(int id)
        {
            lock (_counters)
            {
                if (_counters.TryGetValue(id, out Stopwatch watch))
                    watch.Stop();
            }
        }
    }
}
