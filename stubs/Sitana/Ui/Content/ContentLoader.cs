// Stand-in for the Sitana framework's content loader, headless: paths are relative to the content
// root, "[NAME]" parts are replaced by the special folders added; view definitions are the .xml
// files (extension implied); textures are blank placeholders (no art files are shipped).
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Graphics;
using Sitana.Framework.IO;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Content
{
    public class ContentLoader
    {
        public const int PlaceholderTextureSize = 64;

        readonly Dictionary<string, string> _folders = new Dictionary<string, string>();
        readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public static ContentLoader Current { get; private set; }

        public string RootDirectory { get; private set; }

        ContentLoader(string root) { RootDirectory = Path.GetFullPath(root); }

        public static void Init(IServiceProvider services, string root)
        {
            Current = new ContentLoader(root);
            ContentFiles.Opener = Current.Open;
        }

        public void AddSpecialFolder(string name, string value)
        {
            lock (_cache) { _folders["[" + name + "]"] = value; _cache.Clear(); }
        }

        public string ResolvePath(string path)
        {
            lock (_cache)
                foreach (var folder in _folders) path = path.Replace(folder.Key, folder.Value);
            return path;
        }

        public string FullPath(string path) => Path.Combine(RootDirectory, ResolvePath(path).Replace('\\', '/'));

        public bool Exists(string path) => File.Exists(FullPath(path));

        public Stream Open(string path) => File.OpenRead(FullPath(path));

        public T Load<T>(string path)
        {
            string key = typeof(T).Name + ":" + ResolvePath(path);
            lock (_cache)
                if (_cache.TryGetValue(key, out object cached)) return (T)cached;

            object loaded;
            // Texture2D and NinePatchImage content is not read from files in this stub. A
            // Texture2D is always a blank 64-pixel square and a NinePatchImage is always a new
            // empty one, unlike Sitana's loader, which loads the named asset.
            if (typeof(T) == typeof(DefinitionFile)) loaded = LoadDefinition(path);
            else if (typeof(T) == typeof(Texture2D)) loaded = HeadlessGraphics.CreateTexture(PlaceholderTextureSize, PlaceholderTextureSize);
            else if (typeof(T) == typeof(NinePatchImage)) loaded = new NinePatchImage();
            else if (typeof(T) == typeof(string)) loaded = File.ReadAllText(FullPath(path));
            else throw new NotSupportedException("Content of type " + typeof(T).Name + " is not supported: " + path);
            if (loaded is Texture2D texture) texture.Name = ResolvePath(path); // named by its resolved asset path, as MonoGame's content manager does

            lock (_cache) _cache[key] = loaded;
            return (T)loaded;
        }

        DefinitionFile LoadDefinition(string path)
        {
            string file = FullPath(path);
            if (!File.Exists(file)) file += ".xml";
            using (Stream stream = File.OpenRead(file))
                return DefinitionFile.LoadFile(XFile.Create(stream, ResolvePath(path)));
        }
    }
}
