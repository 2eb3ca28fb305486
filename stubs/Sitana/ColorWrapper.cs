// Stand-in for the Sitana framework's ColorWrapper and ColorsManager (named colours read from
// colour files under the content root).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.IO;

namespace Sitana.Framework
{
    /// <summary>A shared, mutable colour: views holding the wrapper see later changes.</summary>
    public class ColorWrapper
    {
        public Color Value { get; set; }

        public ColorWrapper() { }

        public ColorWrapper(Color color) { Value = color; }

        public static Color operator *(ColorWrapper wrapper, float factor) => wrapper.Value * factor;
    }
}
