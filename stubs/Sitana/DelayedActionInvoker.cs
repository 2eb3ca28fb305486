// Stand-in for the Sitana framework's small static helpers in the Sitana.Framework namespace:
// UiTask, DelayedActionInvoker, Compression, Crypto, DefinedSymbols, UuidGenerator, GraphicsHelper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;

namespace Sitana.Framework
{
    /// <summary>Runs actions on the UI loop (UiTask.Process) once their delay in seconds has passed.</summary>
    public class DelayedActionInvoker
    {
        private readonly List<(double Due, double Added, Action<float> Action)> _actions = new List<(double, double, Action<float>)>();
        private static readonly Stopwatch _clock = Stopwatch.StartNew();

        public static DelayedActionInvoker Instance => Singleton<DelayedActionInvoker>.Instance;

        public void AddAction(float delay, Action<float> action)
        {
            double now = _clock.Elapsed.TotalSeconds;
            lock (_actions)
                _actions.Add((now + delay, now, action));
        }

        /// <summary>Runs the due actions, passing each the seconds since it was added.</summary>
        internal void RunDue()
        {
            double now = _clock.Elapsed.TotalSeconds;
            List<(double Due, double Added, Action<float> Action)> due;
            lock (_actions)
            {
                due = _actions.FindAll(a => a.Due <= now);
                _actions.RemoveAll(a => a.Due <= now);
            }

            foreach (var a in due)
                a.Action((float)(now - a.Added));
        }
    }
}
