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
}
