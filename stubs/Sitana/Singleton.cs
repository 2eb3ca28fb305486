// Stand-in for the Sitana framework's Sitana.Framework.Cs helpers (shared values, singletons,
// the parameterless delegate and a pair), headless.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sitana.Framework.Cs
{
    /// <summary>One lazily created instance of T per type, shared by all callers.</summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _instance;
        private static readonly object _lock = new object();

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_lock)
                    {
                        if (_instance == null)
                            _instance = new T();
                    }
                }
                return _instance;
            }
        }
    }
}
