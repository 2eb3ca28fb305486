// Stand-in for the Sitana framework's object serialization into XNode trees
// (Sitana.Framework.Serialization): IXSerializable, XSerializer, XSerializableAttribute,
// BinarySerializeHelper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Sitana.Framework.Settings;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Serialization
{
    /// <summary>
    /// Writes named values as child nodes of a node and reads them back. Scalars become text;
    /// IXSerializable objects write their own children after their [XSerializable] members, which
    /// are read back before them (with a Type attribute when the runtime type differs from the
    /// declared one); other objects are stored as JSON. Reading through a
    /// whole XFile also finds values one level down (inside the file's wrapper node).
    /// </summary>
    public class XSerializer
    {
        private readonly XNode _node;

        public XSerializer(XNode node)
        {
            _node = node;
        }

        public void Serialize<T>(string name, T value) => WriteValue(Add(name), value, typeof(T));

        public T Deserialize<T>(string name, T defaultValue = default(T))
        {
            XNode node = Find(name);
            return node == null ? defaultValue : (T)ReadValue(node, typeof(T));
        }

        public void SerializeList<T>(string name, List<T> list)
        {
            if (list == null)
            {
                Remove(name);
                return;
            }

            XNode node = Add(name);
            foreach (T item in list)
            {
                XNode child = new XNode(node, "Item");
                WriteValue(child, item, typeof(T));
                node.Nodes.Add(child);
            }
        }

        /// <summary>
        /// The stored list, filled into <paramref name="list"/> when one is given. A missing list
        /// gives <paramref name="list"/>, else a list of the one default item, else null.
        /// </summary>
        public List<T> DeserializeList<T>(string name, T defaultItem = default(T), List<T> list = null)
        {
            XNode node = Find(name);
            if (node == null)
                return list ?? (defaultItem == null ? null : new List<T> { defaultItem });

            List<T> result = list ?? new List<T>();
            result.Clear();
            foreach (XNode child in node.Nodes)
                result.Add((T)(ReadValue(child, typeof(T)) ?? default(T)));
            return result;
        }

        internal XNode Find(string name)
        {
            XNode node = _node.Nodes.Find(n => n.Tag == name);
            if (node == null && _node is XFile)
                node = _node.Nodes.SelectMany(n => n.Nodes).FirstOrDefault(n => n.Tag == name);
            return node;
        }

        internal XNode Add(string name)
        {
            Remove(name);
            XNode node = new XNode(_node, name);
            _node.Nodes.Add(node);
            return node;
        }

        private void Remove(string name) => _node.Nodes.RemoveAll(n => n.Tag == name);

        internal static void WriteValue(XNode node, object value, Type declared)
        {
            if (value == null)
            {
                node.Attributes["Null"] = "1";
                return;
            }

            Type type = value.GetType();
            if (type != declared && type != Nullable.GetUnderlyingType(declared))
                node.Attributes["Type"] = type.FullName + ", " + type.Assembly.GetName().Name;

            if (value is IXSerializable serializable)
            {
                SettingsFile.WriteMembers(node, value);
                serializable.Serialize(node);
            }
            else if (value is DateTime date)
                node.Value = date.ToString("o", CultureInfo.InvariantCulture);
            else if (value is Enum || value is TimeSpan || value is Guid)
                node.Value = value.ToString();
            else if (value is IConvertible)
                node.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            else
                node.Value = JsonConvert.SerializeObject(value);
        }

        internal static object ReadValue(XNode node, Type declared)
        {
            if (node.Attribute("Null") == "1")
                return null;

            Type type = node.HasAttribute("Type") ? Type.GetType(node.Attribute("Type"), true) : declared;
            type = Nullable.GetUnderlyingType(type) ?? type;
            string text = node.Value;

            if (typeof(IXSerializable).IsAssignableFrom(type))
            {
                var obj = (IXSerializable)Activator.CreateInstance(type, true);
                SettingsFile.ReadMembers(node, obj);
                obj.Deserialize(node);
                return obj;
            }
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
                return Guid.Parse(text);
            if (typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            return JsonConvert.DeserializeObject(text, type);
        }
    }
}
