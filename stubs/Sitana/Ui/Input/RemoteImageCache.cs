// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Sitana.Framework.Misc
{
    /// <summary>Nothing is downloaded headless: every client gets NoImage.</summary>
    public class RemoteImageCache
    {
        public Texture2D NoImage { get; set; }

        public Texture2D RegisterClient(Uri uri, ICacheClient client) => NoImage;

        public void RemoveClient(ICacheClient client) { }
    }
}
