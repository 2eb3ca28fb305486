// Stand-in for the Sitana framework's object serialization into XNode trees
// (Sitana.Framework.Serialization): IXSerializable, XSerializer, XSerializableAttribute,
// BinarySerializeHelper.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Serialization
{
    /// <summary>Stores number and date series compactly (base64 of their binary form) under a name.</summary>
    public static class BinarySerializeHelper
    {
        public static void WriteList(XSerializer serializer, string name, List<double> list) => Write(serializer, name, list?.ToArray());

        public static void WriteList(XSerializer serializer, string name, List<int> list) => Write(serializer, name, list?.ToArray());

        public static void WriteList(XSerializer serializer, string name, List<DateTime> list) => Write(serializer, name, list?.Select(d => d.ToBinary()).ToArray());

        public static List<double> ReadBinaryDoubleList(XSerializer serializer, string name) => Read<double>(serializer, name)?.ToList();

        public static List<int> ReadBinaryIntList(XSerializer serializer, string name) => Read<int>(serializer, name)?.ToList();

        public static List<DateTime> ReadBinaryDateTimeList(XSerializer serializer, string name) => Read<long>(serializer, name)?.Select(DateTime.FromBinary).ToList();

        private static void Write<T>(XSerializer serializer, string name, T[] values) where T : struct
        {
            if (values == null)
                return;
            serializer.Add(name).Value = Convert.ToBase64String(MemoryMarshal.AsBytes(values.AsSpan()));
        }

        private static T[] Read<T>(XSerializer serializer, string name) where T : struct
        {
            XNode node = serializer.Find(name);
            return node == null ? null : MemoryMarshal.Cast<byte, T>(Convert.FromBase64String(node.Value)).ToArray();
        }
    }
}
