// Stand-in for the Sitana framework's XML tree (Sitana.Framework.Xml): XNode, and XFile which
// reads XML text and reads/writes the tree in a compact binary form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Sitana.Framework.Xml
{
    /// <summary>A whole document; the file itself is its root element.</summary>
    public class XFile : XNode
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("XNB1");

        private XFile(string name, string tag) : base(null, tag)
        {
            Name = name;
        }

        /// <summary>Name of the file, used in error messages.</summary>
        public string Name { get; private set; }

        /// <summary>A new, empty document whose root element is named <paramref name="name"/>.</summary>
        public static XFile Create(string name) => new XFile(name, name);

        /// <summary>Reads XML text.</summary>
        public static XFile Create(Stream stream) => Create(stream, null);

        public static XFile Create(Stream stream, string name)
        {
            XElement root = XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
            XFile file = new XFile(name, root.Name.LocalName);
            Fill(file, root);
            return file;
        }

        /// <summary>Writes the tree as indented XML text.</summary>
        public void WriteXml(Stream stream)
        {
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
                ToElement(this).Save(writer);
        }

        public static XFile LoadBinary(Stream stream) => LoadBinary(stream, null);

        public static XFile LoadBinary(Stream stream, string name)
        {
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            long start = stream.Position;
            if (!reader.ReadBytes(Magic.Length).SequenceEqual(Magic))
            {
                // The content's default panels ship as XML text (Panels.zip.src).
                stream.Position = start;
                return Create(stream, name);
            }

            XFile file = new XFile(name, null);
            ReadNode(reader, file);
            return file;
        }

        public void WriteBinary(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write(Magic);
            WriteNode(writer, this);
            writer.Flush();
        }

        private static void Fill(XNode node, XElement element)
        {
            node.Line = ((IXmlLineInfo)element).LineNumber;
            foreach (XAttribute a in element.Attributes())
                node.Attributes[a.Name.LocalName] = a.Value;

            foreach (XElement child in element.Elements())
            {
                XNode childNode = new XNode(node, child.Name.LocalName);
                Fill(childNode, child);
                node.Nodes.Add(childNode);
            }

            node.Value = element.HasElements ? string.Concat(element.Nodes().OfType<XText>().Select(t => t.Value)).Trim() : element.Value;
        }

        private static XElement ToElement(XNode node)
        {
            XElement element = new XElement(node.Tag, node.Attributes.Select(a => new XAttribute(a.Key, a.Value)));
            if (!string.IsNullOrEmpty(node.Value))
                element.Add(new XText(node.Value));
            element.Add(node.Nodes.Select(ToElement));
            return element;
        }

        private static void WriteNode(BinaryWriter writer, XNode node)
        {
            writer.Write(node.Tag ?? string.Empty);
            writer.Write(node.Value ?? string.Empty);
            writer.Write(node.Attributes.Count);
            foreach (var a in node.Attributes)
            {
                writer.Write(a.Key);
                writer.Write(a.Value ?? string.Empty);
            }
            writer.Write(node.Nodes.Count);
            foreach (XNode child in node.Nodes)
                WriteNode(writer, child);
        }

        private static void ReadNode(BinaryReader reader, XNode node)
        {
            node.Tag = reader.ReadString();
            node.Value = reader.ReadString();
            for (int i = reader.ReadInt32(); i > 0; i--)
                node.Attributes[reader.ReadString()] = reader.ReadString();

            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                XNode child = new XNode(node, null);
                ReadNode(reader, child);
                node.Nodes.Add(child);
            }
        }
    }
}
