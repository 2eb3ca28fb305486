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
    /// <summary>
    /// An element: tag, attributes, text value and child nodes. The constructor does not add the
    /// node to its parent's Nodes; the caller does.
    /// </summary>
    public class XNode
    {
        public XNode(XNode parent, string tag)
        {
            Parent = parent;
            Tag = tag;
        }

        public XNode Parent { get; private set; }

        public string Tag { get; set; }

        /// <summary>Text content ("" if none).</summary>
        public string Value { get; set; } = string.Empty;

        public List<XNode> Nodes { get; } = new List<XNode>();

        /// <summary>Attributes in document order.</summary>
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();

        /// <summary>Line in the source text (0 if not read from text).</summary>
        public int Line { get; set; }

        /// <summary>The file this node belongs to (null for a detached node).</summary>
        public XFile File
        {
            get
            {
                XNode node = this;
                while (node != null && !(node is XFile))
                    node = node.Parent;
                return (XFile)node;
            }
        }

        /// <summary>The attribute's value, or "" when the node has no such attribute.</summary>
        public string Attribute(string name) => Attributes.TryGetValue(name, out string value) ? value : string.Empty;

        public bool HasAttribute(string name) => Attributes.ContainsKey(name);

        /// <summary>An error message that names the file, line and tag of this node.</summary>
        public string NodeError(string text) => string.Format("{0}({1}): <{2}>: {3}", File?.Name, Line, Tag, text);

        public string NodeError(string text, string arg) => NodeError(string.Format(text, arg));
    }
}
