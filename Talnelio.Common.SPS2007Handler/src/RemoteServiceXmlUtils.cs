using System;
using System.IO;
using System.Xml;

namespace Talnelio.Common.SPS2007Handler
{
    public class RemoteServiceXmlUtils
    {
        /// <summary>Element and prefix names of the error results the handler writes.</summary>
        public const string ErrorCodeAttrPrefix = "0x";
        public const string ErrorStringAttrName = "ErrorText";
        public const string DefaultErrorString = "An error occurred.";

        /// <summary>
        /// Copy the attributes of the first element in xml to the writer
        /// </summary>
        /// <param name="w">Writer receiving the attributes</param>
        /// <param name="xml">Xml holding the element</param>
        public static bool CopyXmlElementAttributes2Writer(XmlTextWriter w, string xml)
        {
            // Always returns false; the result does not say whether any attributes were copied.
            using (var sr = new StringReader(xml))
            using (XmlTextReader r = new XmlTextReader(sr))
            {
                // No resolver, so external entities and DTDs referenced by the fragment are never
                // fetched.
                r.XmlResolver = null;
                r.WhitespaceHandling = WhitespaceHandling.Significant;
                // Skips any declaration, comments and whitespace so the reader sits on the first
                // content node before copying.
                r.MoveToContent();
                // The true argument copies default attributes as well, if the reader reports any.
                w.WriteAttributes(r, true);
            }
            return false;
        }

        /// <summary>
        /// Generate xml with one element and the given element value. <element>value</element>
        /// </summary>
        /// <param name="strElemName">Element name in generated xml</param>
        /// <param name="strVal">Element value in generated element</param>
        /// <returns>Generated element</returns>
        public static string CreateElementVal(string strElemName, string strVal)
        {
            // The name is joined as given; the value is escaped so "<" and "&" become entity
            // references. For example, ("Title", "Home") gives "<Title>Home</Title>".
            return "<" + strElemName + ">" + System.Security.SecurityElement.Escape(strVal) + "</" + strElemName + ">";
        }

        /// <summary>
        /// Copy the start tag and attributes of the first element in xml to the writer
        /// </summary>
        /// <param name="w">Writer receiving the start tag</param>
        /// <param name="xml">Xml holding the element</param>
        /// <param name="bIncStartTag">Whether the start tag is written</param>
        /// <returns>True if a start element was read</returns>
        public static bool CopyXmlElementStartTag2Writer(XmlTextWriter w,
                                             string xml, bool bIncStartTag)
        {
            // Stays false unless an element start tag was actually read.
            bool bRes = false;
            bool bAttRead = false;

            using (var sr = new StringReader(xml))
            using (XmlTextReader r = new XmlTextReader(sr))
            {
                r.XmlResolver = null;
                r.WhitespaceHandling = WhitespaceHandling.Significant;
                // Only the first node is examined, so a leading declaration, comment or whitespace
                // makes the result false.
                if (r.Read())
                {
                    // Runs at most once; the loop only gives the checks a common exit through
                    // break.
                    while (true)
                    {
                        if (XmlNodeType.Element != r.NodeType)
                        {
                            bRes = false;
                            break;
                        }
                        if (!r.IsStartElement())   // In case we didn't have a start node
                        {
                            bRes = false;
                            break;
                        }
                        // Start a new element in the current element
                        if (bIncStartTag)
                        {
                            // The start tag is left open, and the caller must close it with
                            // WriteEndElement.
                            w.WriteStartElement(r.Name);
                        }

                        // Write any attributes of current ELement
                        bAttRead = true;   // We read element creation
                        // An element without attributes still counts as read, so the result is
                        // true.
                        if (!r.HasAttributes)
                        {
                            bRes = true;
                            break;
                        }

                        // handle attributes 
                        while (r.MoveToNextAttribute())
                        {
                            // Attributes are written even when bIncStartTag is false, so the
                            // caller must already have an open start tag on the writer.
                            w.WriteAttributeString(r.Name, r.Value);
                        }
                        bRes = bAttRead;
                        break;            // Finished with this element
                    }
                }
                else
                {
                    // An empty input has no nodes, so this yields false.
                    bRes = bAttRead;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Is Assert if not empty
        /// </summary>
        /// <param name="strIn">String to be tested</param>
        public static bool AssertNotEmpty(string strIn)
        {
            // Returns true for any non-empty string, including whitespace only; it never throws.
            return !string.IsNullOrEmpty(strIn);
        }


        /// <summary>
        /// Get element inner xml
        /// </summary>
        /// <param name="xml">xml</param>
        /// <param name="elementName">Element name</param>
        /// <returns>element inner xml</returns>
        internal static string GetNamedElementInnerXml(string xml, string elementName)
        {
            using (var sr = new StringReader(xml))
            using (XmlTextReader r = new XmlTextReader(sr))
            {
                r.XmlResolver = null;
                r.WhitespaceHandling = WhitespaceHandling.Significant;
                // Returns the first element with a matching name at any depth, in document order.
                while (r.Read())
                {
                    XmlNodeType nType = r.NodeType;
                    if (nType != XmlNodeType.Element)
                        continue;
                    // Compares the qualified name with case, so a prefixed name must include its
                    // prefix.
                    if (r.Name == elementName)
                        return r.ReadInnerXml();
                }
            }
            // No element matched, or the xml held no elements.
            return null;
        }

        /// <summary>
        /// Gets the attribute value of element
        /// </summary>
        /// <param name="strXml">xml</param>
        /// <param name="strElementName">Element name</param>
        /// <param name="strAttributeName">attribute name</param>
        /// <returns>Required attribute value</returns>
        public static XmlNode GetElementAttrXml(string strXml, string strAttributeName, string strAttributeValue)
        {
            // The first element whose attribute has the given value, or null.
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml("<Root>" + strXml + "</Root>");
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
            {
                if (element.GetAttribute(strAttributeName) == strAttributeValue)
                    return element;
            }
            return null;
        }

        /// <summary>
        /// Gets the string of inner xml of first node in xml
        /// </summary>
        /// <param name="strXml">xml</param>
        /// <returns>Inner xml of first node in xml</returns>
        public static string GetElementInnerXml(string strXml)
        {
            using (var sr = new StringReader(strXml))
            using (XmlTextReader r = new XmlTextReader(sr))
            {
                r.XmlResolver = null;
                r.WhitespaceHandling = WhitespaceHandling.Significant;
                // Reads only the first node, so a leading declaration or comment is the node whose
                // inner xml is returned, and that is empty.
                if (!r.Read()) // If no nodes - return null
                    return null;

                return r.ReadInnerXml();
            }
        }
        /// <summary>
        /// Parse input string to boolean
        /// </summary>
        /// <param name="strIn">String to parse</param>
        /// <returns>Parse of strIn to boolean</returns>
        public static bool ParseBool(string strIn)
        {
            // Null or empty gives false; any other text that is not "true" or "false" throws
            // FormatException.
            return (string.IsNullOrEmpty(strIn) ? false : Convert.ToBoolean(strIn));
        }
    }


}
