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
    /// <summary>Reads and writes the [XSerializable] members of a settings object (and, for
    /// XSerializer, of an IXSerializable one).</summary>
    internal static class SettingsFile
    {
        public static void Save(object settings)
        {
            XFile file = XFile.Create("Settings");
            WriteMembers(file, settings);

            if (settings is IXSerializable serializable)
            {
                XNode state = new XNode(file, "State");
                file.Nodes.Add(state);
                serializable.Serialize(state);
            }

            Write(Serializator.PathFromType(settings.GetType()), file);
        }

        public static void Load(object settings)
        {
            string path = Serializator.PathFromType(settings.GetType());
            XFile file;
            using (var storage = new IsolatedStorageManager())
            {
                if (!storage.FileExists(path))
                    return;
                try
                {
                    using (Stream stream = storage.OpenFile(path, OpenFileMode.Read))
                        file = XFile.Create(stream, path);
                }
                catch (Exception e)
                {
                    Diagnostics.ConsoleEx.WriteLine("Settings file {0} unreadable: {1}", path, e.Message);
                    return;
                }
            }

            ReadMembers(file, settings);

            XNode state = file.Nodes.Find(n => n.Tag == "State");
            if (state != null && settings is IXSerializable serializable)
                serializable.Deserialize(state);
        }

        /// <summary>Writes the [XSerializable] members of an object as children of the node.</summary>
        public static void WriteMembers(XNode node, object o)
        {
            XSerializer serializer = new XSerializer(node);
            foreach (MemberInfo member in Members(o.GetType()))
                XSerializer.WriteValue(serializer.Add(member.Name), Get(member, o), MemberType(member));
        }

        /// <summary>Reads back the [XSerializable] members that the node holds.</summary>
        public static void ReadMembers(XNode node, object o)
        {
            XSerializer serializer = new XSerializer(node);
            foreach (MemberInfo member in Members(o.GetType()))
            {
                XNode child = serializer.Find(member.Name);
                if (child == null)
                    continue;

                // One bad value (or a setter that fails this early) must not lose the others.
                try
                {
                    Set(member, o, XSerializer.ReadValue(child, MemberType(member)));
                }
                catch (Exception e)
                {
                    Diagnostics.ConsoleEx.WriteLine("Settings {0}.{1} not loaded: {2}", o.GetType().Name, member.Name, (e.InnerException ?? e).Message);
                }
            }
        }

        public static void Write(string path, XFile file)
        {
            using (var storage = new IsolatedStorageManager())
            using (Stream stream = storage.OpenFile(path, OpenFileMode.Write))
                file.WriteXml(stream);
        }

        private static IEnumerable<MemberInfo> Members(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (MemberInfo member in type.GetMembers(flags))
                    if ((member is FieldInfo || member is PropertyInfo) && member.IsDefined(typeof(XSerializableAttribute), true))
                        yield return member;
            }
        }

        private static Type MemberType(MemberInfo m) => m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;

        private static object Get(MemberInfo m, object o) => m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);

        private static void Set(MemberInfo m, object o, object value)
        {
            if (m is FieldInfo f)
                f.SetValue(o, value);
            else
                ((PropertyInfo)m).SetValue(o, value);
        }
    }
}
