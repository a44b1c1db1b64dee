/*
 * Implements the web part over a raw XmlElement. Property reads, writes and deletes each build an
 * XPath around the property name and act on the matching node. ZoneId and ZoneIndex are stored as
 * such properties, while Type, Assembly and UniqueId are plain fields.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace Talnelio.Common.SPS2003Handler
{
    [DataContract]
    public class TzSPWebPartV2 : TzSPWebPart
    {
        protected XmlElement _webPartXml;        
        private string _uniqueId;
        private string _assembly;
        private string _type;
        /// <summary>
        /// Leaves every member null, so WebPartXml has to be set before any property access.
        /// </summary>
        public TzSPWebPartV2()
        {
        }

        public TzSPWebPartV2(XmlElement webPartXml, string type, string assembly)
        {
            _webPartXml = webPartXml;
            _assembly = assembly;
            _type = type;
        }

        /// <summary>
        /// Adds the local name of each selected node to _fields and creates the list on first use.
        /// With no XML it returns early and _fields stays null.
        /// </summary>
        protected override void PopulateFields()
        {
            if (_webPartXml == null)
            {
                return;
            }
            XmlNodeList xmlnl = _webPartXml.SelectNodes(d.nr(37356));
            if (_fields == null)
            {
                _fields = new List<string>();
            }
            if (xmlnl != null)
            {
                foreach (XmlNode xn in xmlnl)
                {
                    _fields.Add(xn.LocalName);
                }
            }
        }

        /// <summary>
        /// Returns the node's InnerText and throws XmlException when no node matches, so the
        /// ZoneId, ZoneIndex and Title getters also throw for a missing property.
        /// </summary>
        public override string GetPropertyValue(string property)
        {
            XmlNode node = _webPartXml.SelectSingleNode(d.nr(37352) + property + d.nr(37061));
            if (node == null)
            {
                throw new XmlException(string.Format(d.nr(37363), property));
            }
            return node.InnerText;
        }

        /// <summary>
        /// A null or empty value is ignored and the current value stays. A missing node is created
        /// first, but the cached Fields list is not updated with it.
        /// </summary>
        public override void SetPropertyValue(string property, string value)
        {
            if(string.IsNullOrEmpty(value))
            {
                return;
            }
            XmlNode node = _webPartXml.SelectSingleNode(d.nr(37352) + property + d.nr(37061));
            if(node == null)
            {
                node = CreateNewNode(property);
            }
            node.InnerText = value;
        }

        /// <summary>
        /// Creates the element in the owner document without a namespace and appends it to that
        /// document's root element.
        /// </summary>
        private XmlNode CreateNewNode(string s)
        {
            System.Xml.XmlElement xe = _webPartXml.OwnerDocument.CreateElement(s);
            XmlNode result = xe;
            _webPartXml.OwnerDocument.DocumentElement.AppendChild(result);
            return result;
        }

        /// <summary>
        /// A missing property is a no-op. A node that is found has to be a direct child of
        /// _webPartXml, since RemoveChild throws otherwise.
        /// </summary>
        public override void DeletePropertyValue(string property)
        {
            XmlNode node = _webPartXml.SelectSingleNode(d.nr(37352) + property + d.nr(37061));
            if (node != null)
            {
                _webPartXml.RemoveChild(node);
            }
        }
        
        public override TzSPWebPartVType VType
        {
            get
            {
                return TzSPWebPartVType.V2;
            }
        }

        public override string ZoneId
        {
            get
            {
                return GetPropertyValue(d.nr(37329));
            }
            set
            {
                SetPropertyValue(d.nr(37329), value);
            }
        }
        public override string ZoneIndex
        {
            get
            {
                return GetPropertyValue(d.nr(37418));
            }
            set
            {
                SetPropertyValue(d.nr(37418), value);
            }
        }
        public override XmlElement WebPartXml
        {
            get
            {
                return _webPartXml;
            }
            set
            {
                _webPartXml = value;
            }
        }
        public override string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public override string UniqueId
        {
            get 
            { 
                return _uniqueId; 
            }
            set
            {
                _uniqueId = value;
            }
        }

        public override string Assembly
        {
            get
            {
                return _assembly;
            }
            set
            {
                _assembly = value;
            }
        }
    }

  

}
