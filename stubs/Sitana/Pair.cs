// Stand-in for the Sitana framework's Sitana.Framework.Cs helpers (shared values, singletons,
// the parameterless delegate and a pair), headless.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sitana.Framework.Cs
{
    public class Pair<T1, T2>
    {
        public T1 First;
        public T2 Second;

        public Pair() { }

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
