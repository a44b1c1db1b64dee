// Stand-in for MSXML 6.0's DOM (COM interop, namespace MSXML2): the documents, nodes, node lists and
// attribute maps the SharePoint 2001 exporter calls, over System.Xml's XmlDocument. XPath selections
// honour the document's "SelectionNamespaces" property; a node from another document is imported when
// it is appended or inserted (MSXML takes nodes of other documents).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMNode
    {
        string text { get; set; }
        object nodeValue { get; set; }
        string baseName { get; }
        string xml { get; }
        IXMLDOMNamedNodeMap attributes { get; }
        IXMLDOMNodeList childNodes { get; }
        IXMLDOMNode parentNode { get; }
        DOMDocument60Class ownerDocument { get; }
        IXMLDOMNode appendChild(IXMLDOMNode newChild);
        IXMLDOMNode insertBefore(IXMLDOMNode newChild, object refChild);
        IXMLDOMNode cloneNode(bool deep);
        IXMLDOMNode selectSingleNode(string queryString);
        IXMLDOMNodeList selectNodes(string queryString);
    }

    public interface IXMLDOMElement : IXMLDOMNode
    {
        void setAttribute(string name, object value);
    }

    public interface IXMLDOMAttribute : IXMLDOMNode
    {
        object value { get; set; }
    }

    public interface IXMLDOMNodeList : IEnumerable
    {
        int length { get; }
    }

    public interface IXMLDOMNamedNodeMap
    {
        int length { get; }
        IXMLDOMNode get_item(int index);
        IXMLDOMNode getNamedItem(string name);
        IXMLDOMNode setNamedItem(IXMLDOMNode newItem);
    }

    /// <summary>A node of a document: wraps the XmlNode and knows its document (for its selection namespaces).</summary>
    public class DOMNode : IXMLDOMElement, IXMLDOMAttribute
    {
        internal XmlNode Node;
        internal DOMDocument60Class Owner;

        internal DOMNode(XmlNode node, DOMDocument60Class owner)
        {
            Node = node;
            Owner = owner;
        }

        internal static IXMLDOMNode Wrap(XmlNode node, DOMDocument60Class owner)
        {
            return node == null ? null : new DOMNode(node, owner);
        }

        public string text
        {
            get { return Node.InnerText; }
            set
            {
                if (Node is XmlAttribute)
                    Node.Value = value;
                else
                    Node.InnerText = value;
            }
        }

        public object nodeValue
        {
            get { return Node.Value; }
            set { Node.Value = value == null ? null : value.ToString(); }
        }

        public object value
        {
            get { return Node.Value; }
            set { Node.Value = value == null ? null : value.ToString(); }
        }

        public string baseName { get { return Node.LocalName; } }

        public virtual string xml { get { return Node.OuterXml; } }

        public IXMLDOMNamedNodeMap attributes { get { return Node.Attributes == null ? null : new DOMAttributes(Node.Attributes, Owner); } }

        public IXMLDOMNodeList childNodes { get { return new DOMNodeList(Node.ChildNodes, Owner); } }

        public IXMLDOMNode parentNode { get { return Wrap(Node.ParentNode, Owner); } }

        public DOMDocument60Class ownerDocument { get { return Owner; } }

        private XmlNode Own(IXMLDOMNode node)
        {
            XmlNode other = ((DOMNode)node).Node;
            XmlDocument doc = Node as XmlDocument ?? Node.OwnerDocument;
            return other.OwnerDocument == doc ? other : doc.ImportNode(other, true);
        }

        public IXMLDOMNode appendChild(IXMLDOMNode newChild)
        {
            return Wrap(Node.AppendChild(Own(newChild)), Owner);
        }

        public IXMLDOMNode insertBefore(IXMLDOMNode newChild, object refChild)
        {
            var reference = refChild as DOMNode;
            return Wrap(Node.InsertBefore(Own(newChild), reference == null ? null : reference.Node), Owner);
        }

        public IXMLDOMNode cloneNode(bool deep)
        {
            return Wrap(Node.CloneNode(deep), Owner);
        }

        public IXMLDOMNode selectSingleNode(string queryString)
        {
            return Wrap(Node.SelectSingleNode(queryString, Owner.Namespaces), Owner);
        }

        public IXMLDOMNodeList selectNodes(string queryString)
        {
            return new DOMNodeList(Node.SelectNodes(queryString, Owner.Namespaces), Owner);
        }

        public void setAttribute(string name, object value)
        {
            ((XmlElement)Node).SetAttribute(name, value == null ? "" : value.ToString());
        }
    }

    /// <summary>A list of nodes, taken when it is made (the document may change while it is walked).</summary>
    public class DOMNodeList : IXMLDOMNodeList
    {
        private readonly List<IXMLDOMNode> _nodes = new List<IXMLDOMNode>();

        internal DOMNodeList(XmlNodeList nodes, DOMDocument60Class owner)
        {
            foreach (XmlNode node in nodes)
                _nodes.Add(DOMNode.Wrap(node, owner));
        }

        public int length { get { return _nodes.Count; } }

        public IEnumerator GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }
    }

    public class DOMAttributes : IXMLDOMNamedNodeMap
    {
        private readonly XmlAttributeCollection _attributes;
        private readonly DOMDocument60Class _owner;

        internal DOMAttributes(XmlAttributeCollection attributes, DOMDocument60Class owner)
        {
            _attributes = attributes;
            _owner = owner;
        }

        public int length { get { return _attributes.Count; } }

        public IXMLDOMNode get_item(int index)
        {
            return index < _attributes.Count ? DOMNode.Wrap(_attributes[index], _owner) : null;
        }

        public IXMLDOMNode getNamedItem(string name)
        {
            return DOMNode.Wrap(_attributes[name], _owner);
        }

        public IXMLDOMNode setNamedItem(IXMLDOMNode newItem)
        {
            return DOMNode.Wrap(_attributes.SetNamedItem(((DOMNode)newItem).Node), _owner);
        }
    }

    /// <summary>An MSXML 6.0 DOM document.</summary>
    public class DOMDocument60Class : DOMNode
    {
        private static readonly Regex NamespaceDeclaration = new Regex(@"xmlns:(\w+)\s*=\s*(?:""([^""]*)""|'([^']*)')");
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        internal XmlNamespaceManager Namespaces;

        public DOMDocument60Class() : base(new XmlDocument(), null)
        {
            Owner = this;
            Namespaces = new XmlNamespaceManager(Document.NameTable);
        }

        internal XmlDocument Document { get { return (XmlDocument)Node; } }

        public bool async { get; set; }
        public bool resolveExternals { get; set; }
        public bool validateOnParse { get; set; }

        public IXMLDOMElement documentElement { get { return (IXMLDOMElement)Wrap(Document.DocumentElement, this); } }

        public override string xml { get { return Document.OuterXml; } }

        /// <summary>"SelectionNamespaces" ("xmlns:a='DAV:' ...") sets the prefixes XPath selections use; others are kept.</summary>
        public void setProperty(string name, object value)
        {
            _properties[name] = value == null ? null : value.ToString();
            if (name == "SelectionNamespaces")
            {
                Namespaces = new XmlNamespaceManager(Document.NameTable);
                foreach (Match match in NamespaceDeclaration.Matches(_properties[name] ?? ""))
                    Namespaces.AddNamespace(match.Groups[1].Value, match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value);
            }
        }

        public object getProperty(string name)
        {
            string value;
            return _properties.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>Loads a stream or a file (or URL); false when it is not well-formed XML, as MSXML answers.</summary>
        public bool load(object xmlSource)
        {
            try
            {
                Document.RemoveAll();
                if (xmlSource is Stream)
                    Document.Load((Stream)xmlSource);
                else
                    Document.Load(xmlSource.ToString());
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public bool loadXML(string bstrXML)
        {
            try
            {
                Document.RemoveAll();
                Document.LoadXml(bstrXML);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public void save(object destination)
        {
            Document.Save(destination.ToString());
        }

        public IXMLDOMNode createNode(object type, string name, string namespaceURI)
        {
            return Wrap(Document.CreateNode((XmlNodeType)Convert.ToInt32(type), name, namespaceURI ?? ""), this);
        }

        public IXMLDOMElement createElement(string tagName)
        {
            return (IXMLDOMElement)Wrap(Document.CreateElement(tagName), this);
        }

        public IXMLDOMAttribute createAttribute(string name)
        {
            return (IXMLDOMAttribute)Wrap(Document.CreateAttribute(name), this);
        }

        /// <summary>The "xml" instruction is the XML declaration (System.Xml keeps it apart from instructions).</summary>
        public IXMLDOMNode createProcessingInstruction(string target, string data)
        {
            if (target == "xml")
            {
                Match encoding = Regex.Match(data ?? "", @"encoding\s*=\s*['""]([^'""]*)['""]");
                return Wrap(Document.CreateXmlDeclaration("1.0", encoding.Success ? encoding.Groups[1].Value : null, null), this);
            }
            return Wrap(Document.CreateProcessingInstruction(target, data), this);
        }
    }

    /// <summary>The free-threaded DOM document (the same document here).</summary>
    public class FreeThreadedDOMDocument60Class : DOMDocument60Class
    {
    }
}
