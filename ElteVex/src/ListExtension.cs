using System.Collections.Generic;
using System.Linq;

namespace ElteVex
{
    public static class ListExtension
    {
        /// <summary>
        /// Cuts the list to size, or pads it with fill up to size.
        /// </summary>
        public static void Resize<T>(this List<T> list, int size, T fill = default(T))
        {
            if (size < list.Count)
            {
                list.RemoveRange(size, list.Count - size);
            }
            else if (size > list.Count)
            {
                list.AddRange(Enumerable.Repeat(fill, size - list.Count));
            }
        }
    }
}
