// Stand-in for the Sitana framework's input (touch pad, gestures, scrolling, back key, focus) and
// misc services (keyboard manager, remote image cache), headless: there is no touch screen; the
// host taps views through AppMain, and the back key goes to the registered IBackables, newest first.
using System;
using System.Collections.Generic;
using System.Linq;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.Interfaces;

namespace Sitana.Framework.Misc
{
    /// <summary>The back key: asks the registered IBackables, the last added first, until one handles it.</summary>
    public class ExtendedKeyboardManager
    {
        readonly List<IBackable> _backables = new List<IBackable>();

        public static ExtendedKeyboardManager Instance => Singleton<ExtendedKeyboardManager>.Instance;

        public void Add(IBackable backable)
        {
            lock (_backables) { _backables.Remove(backable); _backables.Add(backable); }
        }

        public void Remove(IBackable backable) { lock (_backables) _backables.Remove(backable); }

        public bool OnBackPressed()
        {
            IBackable[] backables;
            lock (_backables) backables = _backables.ToArray();
            return backables.Reverse().Any(b => b.OnBack());
        }
    }
}
