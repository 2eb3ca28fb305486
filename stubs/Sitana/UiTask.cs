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
        /// Called by the UI loop on its thread: runs the queued actions, in order, until none is
        /// left (actions they queue run in the same call, before the views and controllers update),
        /// then the delayed actions that are due. Returns how many queued actions ran.
        /// </summary>
        public static int Process()
        {
            int count = 0;
            while (true)
            {
                EmptyArgsVoidDelegate action;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        break;
                    action = _queue.Dequeue();
                }
                action?.Invoke();
                count++;
            }

            DelayedActionInvoker.Instance.RunDue();
            return count;
        }
    }
}
