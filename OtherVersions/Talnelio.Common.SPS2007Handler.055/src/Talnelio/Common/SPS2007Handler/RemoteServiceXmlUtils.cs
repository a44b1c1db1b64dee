/*
 * Static helpers that pull values out of small XML fragments and copy start tags or attributes
 * from a fragment onto an XmlTextWriter. Every reader-based helper parses the string with a fresh
 * XmlTextReader. Each one sets XmlResolver to null, so no external DTD or entity is fetched. Each
 * one also reports only significant whitespace, so whitespace between elements is skipped. Lookups
 * return null when nothing matches, and an element name is compared against the reader's qualified
 * Name, prefix included. The copy helpers write into whatever element the writer currently has
 * open, so the caller must have started that element and must close it.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using System.IO;

using Talnelio.Common;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.Navigation;

namespace Talnelio.Common.SPS2007Handler
{
    public class RemoteServiceXmlUtils
    {
        #region AssertNotEmpty(string strIn)
        public static bool AssertNotEmpty(string strIn)
        {
            return !string.IsNullOrEmpty(strIn);
        }
        #endregion

        #region ParseBool(string strIn)
        /// <summary>
        /// Null or empty gives false; any other text goes to Convert.ToBoolean, which accepts
        /// "true" or "false" in any case and throws FormatException for other text such as "1".
        /// </summary>
        public static bool ParseBool(string strIn)
        {
            if (!string.IsNullOrEmpty(strIn))
            {
                return System.Convert.ToBoolean(strIn);
            }
            return false;
        }
        #endregion
        #region GetElementInnerXml(string strXml)
        /// <summary>
        /// Only the first token is examined, so the input must begin with the element itself. If it
        /// begins with a declaration or comment, ReadInnerXml sees a non-element and returns an
        /// empty string. Null comes back only when the reader yields no node at all.
        /// </summary>
        public static string GetElementInnerXml(string strXml)
        {
            using (System.IO.StringReader s = new System.IO.StringReader(strXml))
            {

                using (XmlTextReader x = new XmlTextReader(s))
                {
                    x.XmlResolver = null;
                    x.WhitespaceHandling = WhitespaceHandling.Significant;
                    if (x.Read())
                    {
                        return x.ReadInnerXml();
                    }
                }
            }
            return null;
        }
        #endregion GetElementInnerXml(string strXml)

        #region GetElementAttrXml(string strXml, string strElementName, string strAttributeName)
        /// <summary>
        /// Scans in document order and stops at the first element whose name matches. It returns
        /// null when no element matches, and also when that element lacks the attribute. Later
        /// elements with the same name are never looked at.
        /// </summary>
        public static string GetElementAttrXml(string strXml, string strElementName, string strAttributeName)
        {
            using (System.IO.StringReader stringReader = new System.IO.StringReader(strXml))
            {

                using (XmlTextReader x = new XmlTextReader(stringReader))
                {
                    x.XmlResolver = null;
                    x.WhitespaceHandling = WhitespaceHandling.Significant;
                    while (x.Read())
                    {
                        if (x.NodeType == XmlNodeType.Element && x.Name == strElementName)
                        {
                            return x.GetAttribute(strAttributeName);
                        }
                    }
                }
            }
            return null;
        }
        #endregion GetElementAttrXml(string strXml, string strElementName, string strAttributeName)

        #region CreateElementVal(string strElemName, string strVal)
        /// <summary>
        /// The name is placed as given and strVal is escaped, so "&lt;" and "&amp;" become entity
        /// references; for example ("a", "1") gives "&lt;a&gt;1&lt;/a&gt;".
        /// </summary>
        public static string CreateElementVal(string strElemName, string strVal)
        {
            return "<" + strElemName + ">" + System.Security.SecurityElement.Escape(strVal) + "</" + strElemName + ">";
        }
        #endregion CreateElementVal(string strElemName, string strVal)

        /// <summary>
        /// Unlike GetElementInnerXml, this searches the whole fragment depth-first for the first
        /// element named name and returns that element's content. It returns null when no element
        /// has that name.
        /// </summary>
        internal static string FindElementInnerXml(string xml, string name)
        {
            using (System.IO.StringReader s = new System.IO.StringReader(xml))
            {

                using (XmlTextReader r = new XmlTextReader(s))
                {
                    r.XmlResolver = null;
                    // Skip non-significant whitespace
                    r.WhitespaceHandling = WhitespaceHandling.Significant;

                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            if (r.Name == name)
                                return r.ReadInnerXml();
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// MoveToContent skips any declaration, comments or whitespace, so the attributes copied
        /// are those of the root element, defaulted ones included because of the true argument.
        /// They land on the writer's currently open element. The method returns false in every
        /// case.
        /// </summary>
        public static bool CopyXmlElementAttributes2Writer(XmlTextWriter w, string xml)
        {
            using (System.IO.StringReader s = new System.IO.StringReader(xml))
            {

                using (XmlTextReader r = new XmlTextReader(s))
                {
                    r.XmlResolver = null;
                    // Skip non-significant whitespace
                    r.WhitespaceHandling = WhitespaceHandling.Significant;

                    r.MoveToContent();
                    w.WriteAttributes(r, true);
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the first token's attributes one by one onto the writer, starting a new element
        /// of the same name first when bIncStartTag is true. With false, the attributes attach to
        /// the element the writer already has open. No end tag is written.
        /// </summary>
        public static bool CopyXmlElementStartTag2Writer(XmlTextWriter w, string xml, bool bIncStartTag)
        {
            bool retVal = false;
            using (System.IO.StringReader s = new System.IO.StringReader(xml))
            {

                using (XmlTextReader r = new XmlTextReader(s))
                {
                    r.XmlResolver = null;
                    // Skip non-significant whitespace
                    r.WhitespaceHandling = WhitespaceHandling.Significant;

                    // Only the first token counts. A leading declaration or comment leaves retVal
                    // false and writes nothing.
                    if (r.Read())  // get first token
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            if (r.IsStartElement())
                            {
                                if (bIncStartTag)
                                    w.WriteStartElement(r.Name);
                                retVal = true;

                                if (r.HasAttributes)  // Check attributes
                                {
                                    while (r.MoveToNextAttribute()) // Go through all attributes one at a time
                                    {
                                        w.WriteAttributeString(r.Name, r.Value);
                                    }
                                }
                                else
                                    retVal = true;
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
                    }
                }
            }
            return retVal;
        }

    }



}
