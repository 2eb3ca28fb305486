// Stand-in for the Sitana framework's array helper that the project calls as an extension method.
using System;
using System.Collections.Generic;

namespace Sitana.Framework
{
    public static class ArrayExtensions
    {
        /// <summary>The elements as a list of T (each cast; e.g. Enum.GetValues(...).CastTo&lt;E&gt;()).</summary>
        public static List<T> CastTo<T>(this Array array)
        {
            var list = new List<T>(array.Length);
            foreach (object item in array)
                list.Add((T)item);
            return list;
        }
    }
}
