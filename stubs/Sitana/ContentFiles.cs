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
    /// <summary>
    /// How the non-UI part (AppDictionary, ColorsManager) opens files under the content root.
    /// <see cref="Opener"/> can be set by the host or the content loader; by default it uses
    /// Sitana.Framework.Content.ContentLoader.Current.Open (which resolves [BRAND]/[VERSION]) once
    /// that loader exists, else it reads from "Content" beside the program.
    /// </summary>
    public static class ContentFiles
    {
        public static Func<string, Stream> Opener { get; set; }

        public static Stream Open(string path)
        {
            if (Opener != null)
                return Opener(path);

            Type loader = Type.GetType("Sitana.Framework.Content.ContentLoader, Sitana.Framework.Ui");
            object current = loader?.GetProperty("Current", BindingFlags.Public | BindingFlags.Static)?.GetValue(null);
            if (current != null)
            {
                try
                {
                    return (Stream)loader.GetMethod("Open", new[] { typeof(string) }).Invoke(current, new object[] { path });
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Content", path));
        }
    }
}
