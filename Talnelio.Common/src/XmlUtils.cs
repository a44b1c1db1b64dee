/*
 * Static helpers for building, repairing, parsing and reading XML with System.Xml, plus string
 * filters for control characters and an HtmlAgilityPack round trip for HTML text. Escaping and
 * unescaping of single values share one XmlDocument whose root element is created on first use and
 * overwritten by each call; AppendElementIfNotEmpty and FixCommonAttributeMistakes reach it
 * through GetXmlEncodedString. Every method that builds an XmlDocument sets XmlResolver to null
 * before parsing, so no external DTD or entity is fetched. The GetNodeAttr readers catch lookup
 * and parse errors, log them through Log.WriteLine and return the caller's default. The loaders
 * and GetNodeText let XmlException reach the caller, while CompareXmlAttributes and TryParse turn
 * it into false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Collections;
using HtmlAgilityPack;

namespace Talnelio.Common
{
    public class XmlUtils
    {
        private const string C = "XmlUtils";

        /// <summary>
        /// Scratch document shared by GetXmlEncodedString and GetXmlDecodedString. It starts empty,
        /// receives a "temp" root on the first call of either method, and each call replaces that
        /// root's contents.
        /// </summary>
        private static readonly XmlDocument xml = new XmlDocument();

        public static string GetXmlEncodedString(string text)
        {
            XmlElement elm = xml.DocumentElement;
            // The root is created only when missing, so later calls reuse the same "temp" element.
            if (elm == null)
                xml.AppendChild(xml.CreateElement("temp"));
            // Setting InnerText and reading InnerXml makes the DOM escape the text. For example,
            // "a<b&c" comes back as "a&lt;b&amp;c".
            xml.DocumentElement.InnerText = text;
            return xml.DocumentElement.InnerXml;
        }

        public static string GetXmlDecodedString(string encodedText)
        {
            XmlElement elm = xml.DocumentElement;
            if (elm == null)
                xml.AppendChild(xml.CreateElement("temp"));
            // Assigning InnerXml parses the input as a fragment, so entity references are resolved
            // and tags become child nodes; InnerText then joins their text. For example, "a&lt;b"
            // yields "a<b" and "<i>x</i>y" yields "xy". Malformed markup raises XmlException,
            // which is not caught here.
            xml.DocumentElement.InnerXml = encodedText;
            return xml.DocumentElement.InnerText;
        }

        public static string GetXmlChildNodeValue(XmlNode node, string childName)
        {
            // node[childName] yields the first child element with that name. The loop header only
            // sets elm to null, so the body runs at most once and the loop acts as an if with a
            // scoped variable.
            for (XmlElement elm = node[childName]; elm != null; elm = null)
                return elm.Value;
            // Reached only when no child element matched. An attribute of the same name is tried
            // next, and null is returned when neither exists.
            for (XmlAttribute att = node.Attributes[childName]; att != null; )
            {
                return att.Value;
            }
            return null;
        }


        /// <summary>
        /// Compares only the root element's attributes. Names in ignoreList and names present on
        /// just one side are skipped, and element names are not compared. For example, &lt;a x="1"
        /// y="2"/&gt; against &lt;b x="1" z="3"/&gt; gives true, while x="2" in the second string
        /// gives false. If either string fails to parse, the result is false.
        /// </summary>
        public static bool CompareXmlAttributes(string xml1, string xml2, IList<string> ignoreList)
        {
            XmlDocument doc1 = new XmlDocument();
            XmlDocument doc2 = new XmlDocument();
            Dictionary<string, string> attributes1 = new Dictionary<string, string>();
            Dictionary<string, bool> ignoreDict = new Dictionary<string, bool>();
            doc1.XmlResolver = null;
            doc2.XmlResolver = null;
            // A null ignoreList ignores nothing, and a name listed twice just sets the same key
            // again.
            if (null != ignoreList)
            {
                foreach (string ignore in ignoreList)
                    ignoreDict[ignore] = true;
            }

            try
            {
                doc1.LoadXml(xml1);
                foreach (XmlAttribute att1 in doc1.DocumentElement.Attributes)
                {
                    attributes1[att1.Name] = att1.Value;
                }
            }
            catch
            {
                return false;
            }

            try
            {
                doc2.LoadXml(xml2);

                string tmp;
                foreach (XmlAttribute att2 in doc2.DocumentElement.Attributes)
                {
                    if (ignoreDict.ContainsKey(att2.Name))
                        continue;

                    if (attributes1.ContainsKey(att2.Name))
                    {
                        if (attributes1.TryGetValue(att2.Name, out tmp))
                        {
                            // Values are compared as exact strings, so "1" and "01" count as
                            // different.
                            if (tmp != att2.Value)
                                return false;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public static void AppendElementIfNotEmpty(StringBuilder sb, string elementName, object value)
        {
            // Null values and values whose text is empty or only whitespace add nothing. Otherwise
            // the name and the value are both escaped, and the value is written untrimmed. For
            // example, name "n" with value "a&b" appends "<n>a&amp;b</n>".
            if (null == value || 0 == value.ToString().Trim().Length)
                return;
            sb.Append("<").Append(XmlUtils.GetXmlEncodedString(elementName)).Append(">");
            sb.Append(XmlUtils.GetXmlEncodedString(value.ToString()));

            sb.Append("</").Append(XmlUtils.GetXmlEncodedString(elementName)).Append(">");
        }


        public static XmlDocument GetFixedXml(string path)
        {
            // StreamReader detects the encoding from a byte order mark and otherwise reads UTF-8.
            // The reader is disposed once the document is built.
            using (StreamReader reader = new StreamReader(path))
                return GetFixedXml(reader);
        }

        public static XmlDocument GetFixedStringXml(string stringXML)
        {
            // The string passes through ASCIIEncoding, whose default fallback turns each non-ASCII
            // character into '?', before the byte overload reads it back.
            return GetFixedXml(new System.Text.ASCIIEncoding().GetBytes(stringXML));
        }

        public static XmlDocument GetFixedXml(byte[] binaryXML)
        {
            using (MemoryStream ms = new MemoryStream(binaryXML))
            {
                using (StreamReader reader = new StreamReader(ms))
                {

                    return GetFixedXml(reader);
                }
            }
        }

        /// <summary>
        /// Every repair overload ends here. The whole stream is read into one string, patched with
        /// plain text replacements and then parsed. Any XmlException that remains goes to the
        /// caller.
        /// </summary>
        public static XmlDocument GetFixedXml(StreamReader streamReader)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            string xml = streamReader.ReadToEnd();
            // Each "&&" becomes "&&amp;", so that in a pair such as "&&x" the second ampersand at
            // least becomes a valid entity reference.
            xml = xml.Replace("&&", "&&amp;");
            // XML 1.0 does not allow character references to U+0001 or U+000C, and LoadXml would
            // reject them, so these exact spellings are deleted. Other spellings, such as "&#12;",
            // stay in place.
            xml = xml.Replace("&#x1;", "");
            xml = xml.Replace("&#xC;", "");
            xdoc.LoadXml(xml);
            return xdoc;
        }

        /// <summary>
        /// Loads the bytes without any text repair. XmlDocument.Load takes the encoding from the
        /// byte order mark or the XML declaration, and malformed input throws.
        /// </summary>
        public static XmlDocument LoadXmlFromBinary(byte[] binData)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            using (MemoryStream stream = new MemoryStream(binData))
            {
                xdoc.Load(stream);
                return xdoc;
            }
        }

        /// <summary>
        /// A null node is ignored, and a whole document is redirected to its root element. If an
        /// attribute with the same name already exists, Append removes it first, so a second call
        /// replaces the value. Setting InnerText stores the value as plain text, which is escaped
        /// when the XML is written.
        /// </summary>
        public static void AddAttribute(XmlNode node, string attName, string attValue)
        {
            if (null == node) return;

            if (null != (node as XmlDocument))
                node = ((XmlDocument)node).DocumentElement;

            XmlAttribute att = node.OwnerDocument.CreateAttribute(attName);
            att.InnerText = attValue;
            node.Attributes.Append(att);
        }

        public static bool TryParse(string xml)
        {
            try
            {
                // A cheap shape check before parsing. The text must start with '<' and end with
                // '>' with no whitespace around it, so " <a/>" or "<a/>\n" is rejected without
                // being parsed.
                if (string.IsNullOrEmpty(xml) || (!xml.StartsWith("<") || !xml.EndsWith(">")))
                {
                    return false;
                }
                else
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    // Any parse error, including a missing root or two roots, lands in the catch
                    // and yields false. The parsed document is discarded.
                    doc.LoadXml(xml);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The bytes are wrapped in a reader that detects the encoding from a byte order mark and
        /// otherwise uses UTF-8.
        /// </summary>
        public static XmlDocument FixCommonAttributeMistakes(byte[] binaryXML)
        {
            using (MemoryStream ms = new MemoryStream(binaryXML))
            {
                return FixCommonAttributeMistakes(new StreamReader(ms));
            }
        }

        public static XmlDocument FixCommonAttributeMistakes(StreamReader streamReader)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            string xml = streamReader.ReadToEnd();
            // Every '&', including those that already begin valid entities, becomes "&amp;". For
            // example, "&lt;" becomes "&amp;lt;".
            xml = xml.Replace("&", GetXmlEncodedString("&"));
            // Every '<' is escaped as well, including tag openers. This runs after the '&' step so
            // that the "&lt;" it inserts is not escaped twice.
            xml = xml.Replace("<", GetXmlEncodedString("<"));
            xml = Utils.RemoveInvalidXmlChars(xml);
            xdoc.LoadXml(xml);
            return xdoc;
        }


        public static T GetAttribute<T>(XmlReader reader, string attributeName)
        {
            return GetAttribute<T>(reader, attributeName, default(T));
        }

        /// <summary>
        /// The reader must sit on a node that carries attributes, normally an element start tag,
        /// and the loop runs at most once. A missing attribute and an empty value both return
        /// defaultValue. Otherwise Utils.Convert turns the text into T and the result is cast, and
        /// an exception from either step is not caught here. For example,
        /// GetAttribute&lt;int&gt;(reader, "n") with no n returns 0.
        /// </summary>
        public static T GetAttribute<T>(XmlReader reader, string attributeName, T defaultValue)
        {
            for (; reader.HasAttributes; )
            {
                string sattr = null;
                if (!string.IsNullOrEmpty(sattr = reader.GetAttribute(attributeName)))
                {
                    return (T)Utils.Convert(sattr, typeof(T));
                }
                break;
            }

            return defaultValue;
        }

        public static string GetNodeAttrStr(XmlNode node, string attributeName)
        {
            return GetNodeAttrStr(node, attributeName, string.Empty);
        }

        /// <summary>
        /// Unlike GetAttribute&lt;T&gt;, an attribute that exists with an empty value returns ""
        /// rather than defaultValue. A node with no attribute collection or no attributes returns
        /// defaultValue. A null node raises NullReferenceException inside the try, which is logged
        /// before the default is returned.
        /// </summary>
        public static string GetNodeAttrStr(XmlNode node, string attributeName, string defaultValue)
        {
            XmlAttribute attr;
            try
            {
                for (; null != node.Attributes && node.Attributes.Count > 0; )
                {
                    attr = node.Attributes[attributeName];
                    if (null != attr)
                    {
                        return attr.Value;
                    }
                    break;
                }
            }
            catch (Exception x)
            {
                Log.WriteLine(C, "Error getting node attribute: {0}", x);
                return defaultValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Parses the whole string and reads the attribute from its root element. Malformed XML is
        /// logged and yields defaultValue. Because defaultValue is a ulong, the call binds to the
        /// ulong XmlNode overload, not the int one.
        /// </summary>
        public static ulong GetNodeAttrInt(string xml, string attrName, ulong defaultValue)
        {
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.XmlResolver = null;
                xd.LoadXml(xml);
                return GetNodeAttrInt(xd.DocumentElement, attrName, defaultValue);
            }
            catch (Exception x)
            {
                Log.WriteLine(C, "Error getting ulong attribute: {0}", x);
            }
            return defaultValue;
        }

        /// <summary>
        /// ulong.TryParse accepts surrounding whitespace, but "-1", "1.5", "abc" and values above
        /// 18446744073709551615 all return defaultValue. A missing attribute or a non-element node
        /// also returns defaultValue, and so does a null node, after it is logged.
        /// </summary>
        public static ulong GetNodeAttrInt(XmlNode node, string attrName, ulong defaultValue)
        {
            XmlAttribute attr;
            ulong val;
            try
            {
                for (; null != node.Attributes && node.Attributes.Count > 0; )
                {
                    attr = node.Attributes[attrName];
                    if (null != attr)
                    {
                        if (ulong.TryParse(attr.Value, out val))
                        {
                            return val;
                        }
                        else
                            return defaultValue;
                    }
                    break;
                }
            }
            catch (Exception x)
            {
                Log.WriteLine(C, "Error getting ulong attribute: {0}", x);
            }

            return defaultValue;
        }

        /// <summary>
        /// Same rules as the ulong overload but within the int range, so " -42 " gives -42 and
        /// "2147483648" gives defaultValue.
        /// </summary>
        public static int GetNodeAttrInt(XmlNode node, string attrName, int defaultValue)
        {
            XmlAttribute attr;
            int val;
            try
            {
                for (; null != node.Attributes && node.Attributes.Count > 0; )
                {
                    attr = node.Attributes[attrName];
                    if (null == attr)
                    {
                        break;
                    }
                    if (int.TryParse(attr.Value, out val))
                    {
                        return val;
                    }
                    else
                        return defaultValue;
                }
            }
            catch (Exception x)
            {
                Log.WriteLine(C, "Error getting ulong attribute: {0}", x);
            }

            return defaultValue;
        }

        /// <summary>
        /// bool.TryParse accepts only "True" or "False" in any letter case, with surrounding
        /// whitespace, so "1" or "yes" returns defaultValue. Missing attributes, non-element nodes
        /// and null nodes return the default as well.
        /// </summary>
        public static bool GetNodeAttrBool(XmlNode node, string attributeName, bool defaultValue)
        {
            bool val;
            XmlAttribute attr;
            try
            {
                for (; null != node.Attributes && node.Attributes.Count > 0; )
                {
                    attr = node.Attributes[attributeName];
                    if (null != attr)
                    {
                        if (bool.TryParse(attr.Value, out val))
                        {
                            return val;
                        }
                        else
                            return defaultValue;
                    }
                    break;
                }
            }
            catch (Exception x)
            {
                Log.WriteLine(C, "Error getting node attribute: {0}", x);
                return defaultValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Depth-first, pre-order search of every descendant of root, not root itself, matching
        /// Name exactly and case-sensitively with any prefix included. For
        /// &lt;a&gt;&lt;b/&gt;&lt;c&gt;&lt;b/&gt;&lt;/c&gt;&lt;/a&gt; and name "b", both b elements
        /// come back in document order. Each level builds its own list, and the recursion goes as
        /// deep as the tree.
        /// </summary>
        public static List<XmlNode> GetAllNodesByName(XmlNode root, string name)
        {
            List<XmlNode> res = new List<XmlNode>();

            // A node without children returns an empty list, which ends the recursion.
            if (0 == root.ChildNodes.Count)
                return new List<XmlNode>(0);

            foreach (XmlNode node in root)
            {
                if (node.Name == name)
                    res.Add(node);

                res.AddRange(XmlUtils.GetAllNodesByName(node, name));
            }

            return res;
        }


        /// <summary>
        /// All control characters (like \x0003) can cause trouble. They are not printed while printing string but they cause error when attempt to save XML to hard drive.
        /// So, it's not enough to convert <,> &
        /// </summary>
        public static char[] InvalidXmlChar
        {
            get
            {
                // A copy is returned each time, so callers cannot change the shared table.
                return (char[])invalidxmlchar.Clone();
            }
        }

        /// <summary>
        /// Holds U+0000 to U+001F except tab, line feed and carriage return, plus U+007F. The order
        /// of the entries does not affect any result.
        /// </summary>
        private static readonly char[] invalidxmlchar
        = { 
            '\x0000', '\x0001', '\x0002', '\x0003', '\x0004', '\x0005', '\x0006', '\x0007',
            '\x0008', /* the missed '\x0009' */
            '\x000B', '\x000C', '\x000E', '\x000F', '\x0010', '\x0011', '\x0012', '\x0013',
            '\x0014', '\x0015',
            '\x001A', '\x001B', '\x001C', '\x001D', '\x001E', '\x001F', '\x0016', '\x0017', '\x0018', '\x0019', '\x007F'
        };

        /// <summary>
        /// Parses the input with HtmlAgilityPack, rewrites the inner HTML of each top-level node
        /// whose content holds a single or double quote, and writes the whole document back to a
        /// string. Nested nodes change only through their top-level ancestor's inner HTML. Null or
        /// empty input returns an empty string.
        /// </summary>
        public static string GetValidHTMLString(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(input);

            foreach (HtmlNode n in doc.DocumentNode.ChildNodes)
            {
                string text = n.InnerHtml;

                if (text.Contains("'") || text.Contains("\""))
                {
                    text = text.Replace(" ", "&quot;")
                                .Replace("'", "&quot;")
                                .Replace("\"", "&nbsp;");
                }

                n.InnerHtml = text;
            }

            StringBuilder sb = new StringBuilder();
            // Save writes to the StringWriter, which appends to sb, and disposing the writer
            // leaves sb readable.
            using (StringWriter sw = new StringWriter(sb))
            {
                doc.Save(sw);
            }

            return sb.ToString();
        }

        public static string GetPlainTextFromHTML(string input)
        {
            // Null or empty input returns an empty string. Only the two entities below are
            // replaced, as plain text; tags and other entities stay, and input without them comes
            // back unchanged.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            if (input.Contains("&quot;") || input.Contains("&nbsp;"))
            {
                input = input.Replace("&quot;", " ").Replace("&nbsp;", "\"");
            }

            return input;
        }

        /// <summary>
        /// Remove invalid character from XML string. This can be solved using custom SelializationBinder, but code becomes too complex
        /// </summary>
        public static string GetValidXmlString(string input, string replacementString)
        {
            // Null or empty input returns an empty string, not null. Each character of the
            // InvalidXmlChar table is then replaced in turn, so with "?" the text "a\x01b" becomes
            // "a?b", and a null or empty replacementString removes the characters. Tab, line feed
            // and carriage return are kept.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            for (int i = 0; i < InvalidXmlChar.Length; i++)
            {
                if (i < InvalidXmlChar.Length)
                {
                    input = input.Replace(InvalidXmlChar[i].ToString(), replacementString);
                }
            }

            return input;
        }

        /// <summary>
        /// Removes characters that are invalid in Xml. Unlike GetXmlEncodedString, this does not encode the < or > chars
        /// which would render HTML useless.
        /// </summary>
        /// <param name="xml">The input string.</param>
        /// <returns>An output string.</returns>
        public static string RemoveInvalidXmlCharacters(string xml)
        {
            if (null == xml) return null;
            // The class matches the same characters as the invalidxmlchar table; the entries after
            // \x0E-\x1F already fall inside that range. Each match is deleted, markup characters
            // such as '<' and '>' are left as they are, and null input returns null.
            return Regex.Replace(xml, @"[\x00-\x08\x0B\x0C\x0E-\x1F\x1A\x1B\x1C\x1D\x1E\x1F\x7F]", "");
        }


        /// <summary>
        /// Adding closing tag to RecurrenceData
        /// </summary>
        /// <param name="recurrenceDataXml">String XML</param>
        /// <returns>Modified version of XML</returns>
        public static string FixRecurrenceDataXml(string recurrenceDataXml)
        {
            // Null or empty input is returned as it is.
            if (string.IsNullOrEmpty(recurrenceDataXml))
                return recurrenceDataXml;

            return recurrenceDataXml.Replace(@"<repeat>", @"</repeat>");
        }

        /// <summary>
        /// Gets the XML content of a specific node.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        /// <param name="nodeName">The node name.</param>
        /// <returns>XML content of the specific node.</returns>
        public static string GetNodeText(string xmlString, string nodeName)
        {
            // Null or empty input gives "", but malformed XML still throws from LoadXml.
            if (string.IsNullOrEmpty(xmlString))
                return string.Empty;

            XmlDocument parser = new XmlDocument();
            parser.XmlResolver = null;
            parser.LoadXml(xmlString);

            if (null == parser.DocumentElement)
                return string.Empty;

            // nodeName is evaluated as an XPath expression from the root element, so "b" finds the
            // first child b and "//b" the first b anywhere in the document. An invalid expression
            // throws. InnerText returns the joined text of the match with all markup removed.
            XmlNode node = parser.DocumentElement.SelectSingleNode(nodeName);

            if (null == node)
                return string.Empty;

            return node.InnerText;
        }

        /// <summary>
        /// Restores escaped XML values.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        /// <returns>Unescaped XML string.</returns>
        public static string UnescapeXMLValue(string xmlString)
        {
            // Null input is returned as null.
            if (null == xmlString)
                return xmlString;

            // "&amp;" is replaced first, so "&amp;lt;" becomes "&lt;" and then "<". Encoded text
            // is therefore unescaped more than once.
            return xmlString.Replace("&amp;", "&").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", @"<").Replace("&apos;", "'");
        }

        /// <summary>
        /// Escape XML values.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        /// <returns>Escaped XML string.</returns>
        public static string EscapeXMLValue(string xmlString)
        {
            if (null == xmlString)
                return xmlString;

            // '&' is escaped first so that the entities added by the later replacements are not
            // escaped again. For example, a<"b" becomes a&lt;&quot;b&quot;, and null input is
            // returned as null.
            return xmlString.Replace("&", "&amp;").Replace("\"", "&quot;").Replace(">", "&gt;").Replace(@"<", "&lt;").Replace("'", "&apos;");
        }

    }
}
