// Stand-in for the Sitana framework's settings persistence (Sitana.Framework.Settings):
// SingletonSettings<T> and Serializator, storing XML files in the app's storage folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Sitana.Framework.IO;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Settings
{
    public static class Serializator
    {
        /// <summary>Storage path of the settings file for a type.</summary>
        public static string PathFromType(Type type) => Path.Combine("Settings", type.FullName);

        public static void Serialize<T>(string folder, string file, T obj)
        {
            XFile xml = XFile.Create(file);
            new XSerializer(xml).Serialize("Data", obj);
            SettingsFile.Write(Path.Combine(folder, file), xml);
        }

        public static T Deserialize<T>(string folder, string file)
        {
            using (var storage = new IsolatedStorageManager())
            using (Stream stream = storage.OpenFile(Path.Combine(folder, file), OpenFileMode.Read))
                return new XSerializer(XFile.Create(stream, file)).Deserialize<T>("Data");
        }

        public static bool FileExist(string path)
        {
            using (var storage = new IsolatedStorageManager())
                return storage.FileExists(path);
        }
    }
}
