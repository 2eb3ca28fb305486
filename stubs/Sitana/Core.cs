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
    /// <summary>
    /// Marshals work to the UI loop: BeginInvoke queues, the loop calls Process. Actions queued
    /// before any loop runs stay queued until the first Process.
    /// </summary>
    public static class UiTask
    {
        private static readonly Queue<EmptyArgsVoidDelegate> _queue = new Queue<EmptyArgsVoidDelegate>();

        public static void BeginInvoke(EmptyArgsVoidDelegate action)
        {
            lock (_queue)
                _queue.Enqueue(action);
        }

        /// <summary>
        /// Called by the UI loop on its thread: runs the actions queued so far, in order (actions
        /// they queue run on the next call), then the delayed actions that are due. Returns how
        /// many queued actions ran.
        /// </summary>
        public static int Process()
        {
            int count;
            lock (_queue)
                count = _queue.Count;

            for (int i = 0; i < count; i++)
            {
                EmptyArgsVoidDelegate action;
                lock (_queue)
                    action = _queue.Dequeue();
                action?.Invoke();
            }

            DelayedActionInvoker.Instance.RunDue();
            return count;
        }
    }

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

    public static class Compression
    {
        /// <summary>Inflates the first <paramref name="size"/> bytes of zlib data (RFC 1950).</summary>
        public static byte[] DecompressWithZlib(byte[] data, int size)
        {
            using (var input = new MemoryStream(data, 0, size))
            using (var zlib = new ZLibStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                zlib.CopyTo(output);
                return output.ToArray();
            }
        }
    }

    public static class Crypto
    {
        public static class SHA
        {
            public static byte[] ComputeSHA1(byte[] data) => System.Security.Cryptography.SHA1.HashData(data);
        }
    }

    /// <summary>Named switches the app turns on and off at run time (e.g. "dev", a language id).</summary>
    public static class DefinedSymbols
    {
        private static readonly HashSet<string> _symbols = new HashSet<string>();

        public static void Define(string symbol)
        {
            lock (_symbols) _symbols.Add(symbol);
        }

        public static void Undefine(string symbol)
        {
            lock (_symbols) _symbols.Remove(symbol);
        }

        public static bool HasSymbol(string symbol)
        {
            lock (_symbols) return _symbols.Contains(symbol);
        }
    }

    public static class UuidGenerator
    {
        public static string GenerateString() => Guid.NewGuid().ToString();
    }

    public static class GraphicsHelper
    {
        /// <summary>Blends from a (factor 0) to b (factor 1).</summary>
        public static Color MixColors(Color a, Color b, float factor) => Color.Lerp(a, b, MathHelper.Clamp(factor, 0, 1));

        public static Color MultiplyColors(Color a, Color b) =>
            new Color(a.R * b.R / 255, a.G * b.G / 255, a.B * b.B / 255, a.A * b.A / 255);

        /// <summary>Texture size scaled; a missing (headless) texture has size zero.</summary>
        public static Point TextureSize(Texture2D texture, double scale) =>
            texture == null ? Point.Zero : new Point((int)(texture.Width * scale), (int)(texture.Height * scale));
    }
}
