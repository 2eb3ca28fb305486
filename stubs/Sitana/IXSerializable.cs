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
    public interface IXSerializable
    {
        void Serialize(XNode node);
        void Deserialize(XNode node);
    }
}
