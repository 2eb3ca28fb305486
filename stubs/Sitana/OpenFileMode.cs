// Stand-in for the Sitana framework's storage classes (Sitana.Framework.IO): the app's private
// storage on a real folder, and zip archives read or written through the same interface.
using System;
using System.IO;
using System.IO.Compression;
using System.IO.Enumeration;
using System.Linq;
using System.Reflection;

namespace Sitana.Framework.IO
{
    public enum OpenFileMode
    {
        Read,
        ReadOnly,
        Write,
        Create,
        CreateOrOpen
    }
}
