// Stand-in for the Sitana framework's Sitana.Framework.Cs helpers (shared values, singletons,
// the parameterless delegate and a pair), headless.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sitana.Framework.Cs
{
    public delegate void EmptyArgsVoidDelegate();
}
