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
}
