/*
 * These are static helpers for a SharePoint migration handler. They read attributes and text from
 * SOAP field metadata, falling back to defaults and logging instead of throwing. They detect and
 * format error codes in web-service replies, and turn field definition nodes into Property
 * objects. They also parse and build the meta_info packets of Vermeer RPC replies and upload a
 * document through the FPSE "put document" call. An upload runs UploadDocumentFPSE, then
 * GetAdjustedProperties (which first runs RecalculateModerationStatus and
 * GetApproveAndPublishFlags), then GetDocumentParams and BuildMetaInfoFromProperties, the upload
 * call, CheckUploadedFilesize, the status check and GetListItemIdByUrl. State is shared through
 * the two static name maps set up in the static constructor and through the global Options flags,
 * which RecalculateModerationStatus can also write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Publishing;
using Microsoft.SharePoint.Client.Taxonomy;
using Microsoft.Win32;
using Talnelio.Common.SPHandlerBase;
using Talnelio.Common.SPOMigration.ServiceAndDataContract;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper;
using Talnelio.Common.ServiceClientManager;
using ListItem = Talnelio.Common.SPS2003Handler.ListItem;
using Property = Talnelio.Common.SPS2003Handler.Property;
using PropertyCollection = Talnelio.Common.SPS2003Handler.PropertyCollection;
using File = System.IO.File;
using PropertyType = Talnelio.Common.SPS2003Handler.PropertyType;
using NoteTextTypeEnum = Talnelio.Common.SPS2003Handler.NoteTextTypeEnum;
using UserSelectionMode = Talnelio.Common.SPS2003Handler.UserSelectionMode;
using ChoiceFormatsEnum = Talnelio.Common.SPS2003Handler.ChoiceFormatsEnum;

namespace Talnelio.Common.SP2013OnlineHandler
{
    public class SPSRemoteUtils
    {
        /// <summary>
        /// Log channel name that the methods below pass as the first argument to Log.WriteLine. It
        /// is a public static field, not a const, so other code can reassign it.
        /// </summary>
        public static String MANAGERLOG = "MANAGERLOG";
      
        /// <summary>
        /// Maps vti_ property names used in Vermeer RPC packets to the display names used by
        /// Property objects. A StringDictionary lowercases its keys and its indexer returns null
        /// for a missing key, so callers look up names without regard to case and test the result
        /// against null.
        /// </summary>
        public static StringDictionary VtiToSpsPropertyMap;
        /// <summary>
        /// Inverse of VtiToSpsPropertyMap, from display name to vti_ name.
        /// BuildMetaInfoFromProperties uses it to turn names back into vti_ form when writing
        /// packets.
        /// </summary>
        public static StringDictionary SpsToVtiPropertyMap;

        /// <summary>
        /// Runs once before first use, so both maps are filled before any static method reads them.
        /// The reverse map is derived from the forward one, so adding a pair to the forward list is
        /// enough to keep the two consistent.
        /// </summary>
        static SPSRemoteUtils()
        {
            VtiToSpsPropertyMap = new StringDictionary();
            VtiToSpsPropertyMap["vti_timecreated"] = "Created Date";
            VtiToSpsPropertyMap["vti_timelastmodified"] = "Last Modified";
            VtiToSpsPropertyMap["vti_title"] = "Title";
            VtiToSpsPropertyMap["vti_author"] = "Author";
            VtiToSpsPropertyMap["vti_modifiedby"] = "Editor";
            VtiToSpsPropertyMap["vti_description"] = "Description";
            VtiToSpsPropertyMap["vti_keywords"] = "Keywords";

            SpsToVtiPropertyMap = new StringDictionary();
            // Keys come back lowercased from a StringDictionary; the vti_ names are already
            // lowercase, so the reverse map's values equal the names written above. If two vti_
            // names ever shared one display name, the one enumerated last would win in the reverse
            // map.
            foreach (string k in VtiToSpsPropertyMap.Keys)
            {
                SpsToVtiPropertyMap[VtiToSpsPropertyMap[k]] = k;
            }
        }


        /// <summary>
        /// Returns the attribute's text, or null when the node has no attributes, lacks this one,
        /// or access throws (for example on a null node). The error is logged rather than thrown,
        /// so callers must treat null as "absent".
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetNodeAttr(XmlNode node, string attrName)
        {
            try
            {
                // Attributes is null for non-element nodes such as text nodes, and the count check
                // skips elements that carry no attributes at all.
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attr = node.Attributes[attrName];
                    if (attr != null)
                    {
                        return attr.Value;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeAttr", exc);
            }
            return null;

        }
        /// <summary>
        /// Same lookup as the overload above but returns defaultVal instead of null when the
        /// attribute is missing or an error is logged. An attribute that is present but empty still
        /// returns the empty string, not the default.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetNodeAttr(XmlNode node, string attrName, string defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attr = node.Attributes[attrName];
                    if (attr != null)
                    {
                        return Convert.ToString(attr.Value);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeAttr", exc);
            }
            return defaultVal;
        }

        /// <summary>
        /// A missing attribute and one whose text does not parse both give defaultVal. For example
        /// Min="12" gives 12, while "12.5" or "abc" gives the default, because int.TryParse accepts
        /// only whole numbers with optional sign and surrounding white space.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static int GetNodeAttrInt(XmlNode node, string attrName, int defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attr = node.Attributes[attrName];
                    if (attr != null)
                    {
                        int x;
                        // TryParse uses the current culture, so group separators or
                        // culture-specific signs are read as that culture defines them.
                        if (!int.TryParse(attr.Value, out x))
                        {
                            return defaultVal;
                        }
                        return x;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeAttrInt", exc);
            }
            return defaultVal;

        }

        /// <summary>
        /// Unsigned variant of GetNodeAttrInt with the same fallback rules. A negative value such
        /// as "-1" fails the ulong parse and yields defaultVal.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static ulong GetNodeAttrUlong(XmlNode node, string attrName, ulong defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attr = node.Attributes[attrName];
                    if (attr != null)
                    {
                        ulong x;
                        if (!ulong.TryParse(attr.Value, out x))
                        {
                            return defaultVal;
                        }
                        return x;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeAttrInt", exc);
            }
            return defaultVal;

        }

        /// <summary>
        /// Shortcut that treats a missing or unparsable flag as false, which is how
        /// FieldNodeToProperty reads ReadOnly, Hidden, Required and the other boolean field
        /// attributes.
        /// </summary>
        public static bool GetNodeAttrBool(XmlNode node, string attrName)
        {
            return GetNodeAttrBool(node, attrName, false);
        }

        /// <summary>
        /// bool.TryParse accepts "True" or "false" in any letter case with surrounding white space.
        /// "TRUE" gives true, but "1", "0" or "yes" give defaultVal, so numeric flags in field XML
        /// read as the default.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static bool GetNodeAttrBool(XmlNode node, string attrName, bool defaultVal)
        {
            try
            {
                if (node.Attributes != null && node.Attributes.Count > 0)
                {
                    XmlAttribute attr = node.Attributes[attrName];
                    if (attr != null)
                    {
                        bool b;
                        if (!bool.TryParse(attr.Value, out b))
                        {
                            return defaultVal;
                        }
                        return b;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeAttrBool", exc);
            }
            return defaultVal;

        }

        /// <summary>
        /// Looks only at direct child elements whose qualified name equals sNodeName, not at deeper
        /// descendants. It returns the concatenated InnerText of the first match, or null when
        /// there is none or an error was logged.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetNodeValue(XmlNode node, string sNodeName)
        {
            try
            {


                XmlElement nd = node[sNodeName];
                if (nd != null)
                {
                    return nd.InnerText;


                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeValue", exc);
            }
            return null;
        }

        /// <summary>
        /// Matches a direct child by local name plus namespace URI, so ns must be the full
        /// namespace URI, not a prefix.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetNodeValue(XmlNode node, string nodeName, string ns)
        {
            try
            {
                XmlElement nd = node[nodeName, ns];
                if (nd == null)
                {
                    return null;
                }
                return nd.InnerText;
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeValue", exc);
            }
            return null;
        }

        /// <summary>
        /// Here nodeName is an XPath expression whose prefixes are resolved through nsmgr;
        /// FieldNodeToProperty passes "ns:Default" with the SharePoint SOAP namespace manager. An
        /// invalid expression or an unknown prefix throws inside, which is logged and returns null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetNodeValue(XmlNode node, string nodeName, XmlNamespaceManager nsmgr)
        {
            try
            {
                XmlNode nd = node.SelectSingleNode(nodeName, nsmgr);
                if (nd != null)
                {
                    return nd.InnerText;


                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "An error occurred in GetNodeValue", exc);
            }
            return null;
        }

        /// <summary>
        /// Diagnostic function. Writes data to into given file.
        /// </summary>
        /// <param name="data">Data to dump</param>
        /// <param name="baseFileName">Output file name</param>
        public static void DumpBinaryDataToLog(byte[] data, string baseFileName)
        {
            try
            {
                string pathBaseDir = Log.DefaultDir;

                DateTime now = DateTime.Now;
                // The prefix is the current local time as hour_minute_second_hundredths, then
                // day-month and two-digit year, joined to the base name. Two dumps with the same
                // base name in the same hundredth of a second write to the same file.
                string fileName = now.ToString("HH_mm_ss_ff~dd-MM-yy") + "_" + baseFileName;
                // FileMode.Create replaces an existing file of the same name. The using block
                // closes the stream even when the write fails.
                using (BinaryWriter wr = new BinaryWriter(File.Open(Path.Combine(pathBaseDir, fileName), FileMode.Create)))
                {
                    wr.Write(data);
                    wr.Flush();
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "Error while dumping binary data to Log folder, fileName: '{0}'", baseFileName, exc);
            }
        }

        /// <summary>
        /// Returns a unique path in the temp folder without creating a file there, so the caller
        /// creates it. The GUID name has no extension.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetTempFileName()
        {
            try
            {
                string tempDir = Path.GetTempPath();
                Guid g = Guid.NewGuid();
                return Path.Combine(tempDir, g.ToString());
            }
            catch (Exception)
            {
            }
            // Reached only if building the GUID path threw. Path.GetTempFileName, unlike the path
            // above, creates an empty file on disk.
            return Path.GetTempFileName();
        }

        /// <summary>
        /// To use with xml method results that include the namespace "xmlns", or those who don't:
        /// </summary>
        public static bool CheckMethodResults(XmlNode ndResult)
        {
            // A missing result counts as failure, as does any exception below.
            if (ndResult == null)
            {
                return false;
            }
            try
            {
                // The namespace test searches the whole serialized XML for "xmlns", so that text
                // appearing inside an element's text also selects the prefixed query. Because the
                // XPath starts with "//", it searches the entire owning document, not only
                // ndResult's subtree.
                XmlNodeList ndErrors = ndResult.OuterXml.IndexOf("xmlns") != -1 ?
                    ndResult.SelectNodes("//ns:ErrorCode", XmlNamespaceContants.SharePointSoap) :
                    ndResult.SelectNodes("//ErrorCode");

                bool bSuccess = true;
                if (ndErrors != null)
                {
                    foreach (XmlNode nd in ndErrors)
                    {
                        // ErrorCode text is read as hexadecimal, and Convert.ToUInt32 with base 16
                        // accepts an optional "0x" prefix. "0x00000000" passes, while "0x81020014"
                        // marks failure. Text that is not hex throws and is turned into false by
                        // the catch.
                        uint iErr = Convert.ToUInt32(nd.InnerXml, 16);
                        if (iErr != 0)
                        {
                            bSuccess = false;
                            break;
                        }
                    }
                }
                // A result with no ErrorCode elements at all counts as success.
                return bSuccess;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The same check over a method result given as XML text; text that is no XML fails.
        /// </summary>
        public static bool CheckMethodResults(string xml)
        {
            // Null or empty text fails, and so does text that does not parse as XML; otherwise the
            // root element goes through the node overload.
            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                return false;
            }
            return CheckMethodResults(doc.DocumentElement);
        }

        /// <summary>
        /// Return the error message Text (including ErrorCode) from the method result. 
        /// This function performs better, but it doesn't allow namespace in the response.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static string GetErrorMessageFromMethodResult(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return "Unspecified error. (Empty result)";
            }
            try
            {
                string msg = string.Empty, errors = string.Empty;
                // Reads forward only without building a DOM. Element names are compared against
                // the qualified name, so a prefixed element such as "x:ErrorText" is not matched.
                using (XmlReader r = XmlReader.Create(new StringReader(xml)))
                {
                    while (r.Read())
                    {
                        if (r.NodeType == XmlNodeType.Element)
                        {
                            // Every ErrorText and ErrorCode element is appended with no separator,
                            // so several codes run together in the result. For example
                            // <ErrorText>Bad</ErrorText><ErrorCode>0x81</ErrorCode> yields "Bad -
                            // ErrorCode:0x81".
                            if (string.Compare(r.Name, "ErrorText", true) == 0)
                            {
                                msg += r.ReadString();
                            }
                            if (string.Compare(r.Name, "ErrorCode", true) == 0)
                            {
                                errors += r.ReadString();
                            }
                        }
                    }
                }
                // When neither element appears, the result is just " - ErrorCode:" with both parts
                // empty.
                return msg + " - ErrorCode:" + errors;
            }
            catch
            {
                return "Unspecified error.";
            }
        }

        /// <summary>
        /// Return the error message Text (including ErrorCode) from the method result. Supports namespace included response. 
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static string GetErrorMessageFromMethodResult(XmlNode ndResult)
        {
            // Unlike the string overload, only the first ErrorText and first ErrorCode are used.
            // When neither exists, the empty string is returned.
            try
            {
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());
                if (ndResult == null)
                {
                    return "No response message";
                }
                XmlNode nErrText, nErrCode;
                // Same "xmlns" test as CheckMethodResults; the namespace URI here is written
                // inline rather than taken from XmlNamespaceContants.
                if (ndResult.OuterXml.IndexOf("xmlns") != -1)
                {
                    nsmgr.AddNamespace("ns", "http://schemas.microsoft.com/sharepoint/soap/");
                    nErrText = ndResult.SelectSingleNode("//ns:ErrorText", nsmgr);
                    nErrCode = ndResult.SelectSingleNode("//ns:ErrorCode", nsmgr);
                }
                else
                {
                    nErrText = ndResult.SelectSingleNode("//ErrorText");
                    nErrCode = ndResult.SelectSingleNode("//ErrorCode");
                }
                string retVal = string.Empty;
                if (nErrText != null)
                {
                    retVal += nErrText.InnerText;
                }
                if (nErrCode != null)
                {
                    retVal += " - ErrorCode:" + nErrCode.InnerText;
                }
                return retVal;
            }
            catch
            {
                return "Unspecified error.";
            }
        }

        /// <summary>
        /// Decodes a name for output with whitespace character escape sequences removed.<br/>
        /// Example: "abc_x0020_def" ==&gt; "abc def"
        /// </summary>
        public static string DecodeName(string name)
        {
            // XmlConvert decodes every _xHHHH_ escape in the name, not only encoded spaces, so any
            // character SharePoint escaped in an internal field name is restored.
            return XmlConvert.DecodeName(name);
        }

        #region UI STUFF

        /// <summary>
        /// Matches val against the enum's member names without regard to case. Unlike Enum.Parse, a
        /// numeric string does not match. On failure the out value is Undefined and the result is
        /// false.
        /// </summary>
        internal static bool TryParsePropertyType(string val, out PropertyType type)
        {
            string[] vals = Enum.GetNames(typeof(PropertyType));
            type = PropertyType.Undefined;
            foreach (string s in vals)
            {
                if (string.Compare(s, val, true) == 0)
                {
                    type = (PropertyType)Enum.Parse(typeof(PropertyType), s);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Chooses the type in this order: the BaseType attribute, then BaseRenderingType, then the
        /// Type attribute. Every unrecognized or failing case ends as Text, so this method does not
        /// throw for an unknown type.
        /// </summary>
        public static PropertyType GetPropertyType(XmlNode fieldNode)
        {
            string name = DecodeName(GetNodeAttr(fieldNode, "Name"));
            try
            {
                string baseType = GetNodeAttr(fieldNode, "BaseType");
                string baseRenderingType = GetNodeAttr(fieldNode, "BaseRenderingType");
                // BaseRenderingType is used only when BaseType is absent; when both exist,
                // BaseType wins.
                if (baseType == null)
                    baseType = baseRenderingType;

                // With neither base attribute, the field's own Type attribute decides.
                if (baseType == null)
                {
                    // SPSList2 metadata were took from wrong node. Old code uses "Type" to set property type. Backward compatibility support.
                    if (fieldNode.Attributes != null)
                    {
                        // Taxonomy field types are treated as lookups, single or multi. A node
                        // without a Type attribute throws here and the catch below returns Text.
                        string strPropTypeVal = fieldNode.Attributes["Type"].Value;
                        if (strPropTypeVal.Equals("TaxonomyFieldType"))
                        {
                            strPropTypeVal = "Lookup";
                        }
                        else if (strPropTypeVal.Equals("TaxonomyFieldTypeMulti"))
                        {
                            strPropTypeVal = "LookupMulti";
                        }

                        PropertyType parsedType;
                        // If the Type text is not an enum name, the code falls through to log and
                        // return Text.
                        if (TryParsePropertyType(strPropTypeVal, out parsedType))
                            return parsedType;
                    }

                    Log.WriteLine(MANAGERLOG, "Did not manage to parse property type, trying to find parent-type in field-types definitions.");
                    return PropertyType.Text;
                }
                else
                {
                    // SPSList2 metadata - New custom field type - note it
                    Log.WriteLine(MANAGERLOG, "Found custom property type: {0} for property: {1}", baseType, name);
                    // Enum.Parse with ignoreCase; a custom base type name that is not an enum
                    // member throws and is turned into Text by the catch.
                    return (PropertyType)Enum.Parse(typeof(PropertyType), baseType, true);
                }
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "Did not manage to parse property type, trying to find parent-type in field-types definitions.", exc);

                return PropertyType.Text;
            }
        }

        /// <summary>
        /// Returns true if given string is a resource string like :$Resources:core,wc_smph_webMembers;
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsResourceString(string value)
        {
            // Null or empty is not a resource string.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            // The match is case-sensitive and may sit anywhere in the text, so
            // "$Resources:core,name;" qualifies and "$resources:..." does not.
            if (value.IndexOf("$Resources") == -1)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// RichText="TRUE" with RichTextMode exactly "FullHtml" (case-sensitive) gives enhanced
        /// rich text. RichText alone gives rich text, and anything else, including an unparsable
        /// RichText, gives plain text.
        /// </summary>
        private static NoteTextTypeEnum GetNoteTextType(XmlNode fieldNode)
        {
            if (GetNodeAttrBool(fieldNode, "RichText"))
            {
                if (string.Compare(GetNodeAttr(fieldNode, "RichTextMode"), "FullHtml") == 0)
                {
                    return NoteTextTypeEnum.EnhancedRichText;
                }
                return NoteTextTypeEnum.RichText;
            }
            else
                return NoteTextTypeEnum.PlainText;
        }
        /// ****************************** Handle Document Lib *******************
        private static string[] GetModStatChoices()
        {
            // Choices use the "id;#label" form with the array index equal to the id, 0 through 4.
            // A new array is built on each call, so a caller changing its copy cannot affect other
            // properties.
            string[] choices = new string[5];
            choices[0] = "0;#Approved";
            choices[1] = "1;#Rejected";
            choices[2] = "2;#Pending";
            choices[3] = "3;#Draft";
            choices[4] = "4;#Scheduled";
            return choices;
        }
        /// <summary>
        /// Works on a deep clone so the caller's node, which FieldNodeToProperty keeps reading
        /// afterwards, keeps its DisplayPattern children. Only direct children named DisplayPattern
        /// (in any letter case) are removed.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        private static XmlNode ClearPropertyExtraAttributes(XmlNode fieldNode)
        {
            /* Preserve the xml element by cloning it and clearing selected elements */
            XmlNode fieldNodeClone = fieldNode.CloneNode(true);

            /* Clear child nodes from SOAP metadata nodes */
            if (fieldNodeClone.ChildNodes.Count > 0)
            {
                // Nodes to remove are gathered first because removing them while iterating the
                // live ChildNodes list would skip siblings.
                List<XmlNode> removedNodes = new List<XmlNode>();
                foreach (XmlNode childNode in fieldNodeClone.ChildNodes)
                {
                    if (string.Compare(childNode.Name, "DisplayPattern", true) == 0)
                    {
                        removedNodes.Add(childNode);
                    }
                }
                foreach (XmlNode childNode in removedNodes)
                {
                    fieldNodeClone.RemoveChild(childNode);
                }
            }

            // The clone's OuterXml becomes the property's ExtraAttributes, so whatever is removed
            // here is absent from that stored markup.
            return fieldNodeClone;
        }
        /// <summary>
        /// Fills the given property from a field definition node.
        /// Returns null for fields that should not be turned into properties.
        /// </summary>
        /// <param name="fieldNode"></param>
        /// <param name="prop"></param>
        /// <param name="lcid"></param>
        /// <param name="isFromTemplate"></param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        internal static Property FieldNodeToProperty(XmlNode fieldNode, Property prop, uint lcid, bool isFromTemplate)
        {
            // A field node lacking a Type attribute is skipped with a null result. A node whose
            // Attributes collection is null passes this check. prop is filled in place and the
            // same instance is returned, but the null returns below come after Type and
            // DisplayName have already been written into prop.
            if (fieldNode.Attributes != null && fieldNode.Attributes["Type"] == null)
            {
                Log.WriteLine(MANAGERLOG, "Did not find type for property node: {0}", fieldNode.OuterXml);
                return null;
            }
            try
            {
                // GetPropertyType handles its own errors, but anything that escapes is logged and
                // rethrown so the caller sees the failure.
                prop.Type = GetPropertyType(fieldNode);
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "Failed to parse property type.", exc);
                throw;
            }
            // Workflow status fields are not turned into properties.
            if (prop.Type == PropertyType.WorkflowStatus)
            {
                return null;
            }
            /* Common attributes to all property types */

            prop.DisplayName = GetNodeAttr(fieldNode, "DisplayName");
            // prop.Name must already be set by the caller; this method reads it but never assigns
            // it. Fields whose name or display name holds a resource string are dropped.
            if (IsResourceString(prop.Name) || IsResourceString(prop.DisplayName))
            {
                return null;
            }
            prop.AuthoringInfo = GetNodeAttr(fieldNode, "AuthoringInfo");
            prop.Description = GetNodeAttr(fieldNode, "Description");
            prop.ColName = GetNodeAttr(fieldNode, "ColName");
            // Either ReadOnly or ReadOnlyEnforced being "TRUE" makes the property read-only.
            prop.ReadOnly = GetNodeAttrBool(fieldNode, "ReadOnly") || GetNodeAttrBool(fieldNode, "ReadOnlyEnforced");
            prop.Hidden = GetNodeAttrBool(fieldNode, "Hidden");
            prop.Required = GetNodeAttrBool(fieldNode, "Required");
            prop.FillInChoice = GetNodeAttrBool(fieldNode, "FillInChoice");
            // The ID attribute is required. A missing or malformed value makes the Guid
            // constructor throw out of this method, because no handler surrounds it.
            prop.Id = new Guid(GetNodeAttr(fieldNode, "ID"));
            // A property named ContentType (any letter case) becomes a Choice whatever type was
            // parsed, so the CHOICES handling below applies to it.
            if (string.Compare(prop.Name, "ContentType", true, CultureInfo.InstalledUICulture) == 0)
            {
                prop.Type = PropertyType.Choice;
            }
            prop.Sealed = GetNodeAttrBool(fieldNode, "Sealed");
            prop.FromBaseType = GetNodeAttrBool(fieldNode, "FromBaseType");
            // Built-in status is derived rather than read: a field is built in when it comes from
            // the base type, is sealed, or is computed.
            prop.BuiltIn = prop.FromBaseType || prop.Sealed || prop.Type == PropertyType.Computed;

            prop.Format = GetNodeAttr(fieldNode, "Format");
            // Choice fields map Format to ChoiceFormatsEnum. The parse is case-sensitive, and an
            // unknown format name throws out of this method.
            if (prop.Type == PropertyType.Choice)
            {
                if (!String.IsNullOrEmpty(prop.Format) && prop.Format.Trim().Length > 0)
                {
                    prop.ChoiceFormat = (ChoiceFormatsEnum)Enum.Parse(typeof(ChoiceFormatsEnum), prop.Format);
                }
            }
            if (prop.Type == PropertyType.Currency)
            {
                // For currency fields Format is overwritten with the LCID attribute, so it holds a
                // locale id rather than the Format attribute.
                prop.Format = GetNodeAttr(fieldNode, "LCID");
            }
            if (prop.Type == PropertyType.Text)
            {
                string maxLength = GetNodeAttr(fieldNode, "MaxLength");
                try
                {
                    // A text field without MaxLength gets "255". The catch guards against the
                    // setter rejecting the value.
                    prop.MaxLength = maxLength ?? "255";
                }
                catch
                {
                    // MaxLength String must be at least 1 characters long
                }
            }

            if (prop.Type == PropertyType.Note)
            {
                prop.NoteTextType = GetNoteTextType(fieldNode);
            }

            // Min, Max and Decimals are copied as raw strings; a missing attribute stays null.
            if (prop.Type == PropertyType.Number || prop.Type == PropertyType.Currency)
            {
                prop.MinValue = GetNodeAttr(fieldNode, "Min");
                prop.MaxValue = GetNodeAttr(fieldNode, "Max");
                prop.DecimalPlaces = GetNodeAttr(fieldNode, "Decimals");
                if (prop.Type == PropertyType.Number)
                {
                    prop.IsPercentage = GetNodeAttr(fieldNode, "Percentage");
                    // Number fields without Decimals default to "2" decimal places, while currency
                    // fields keep null.
                    if (prop.DecimalPlaces == null)
                    {
                        prop.DecimalPlaces = "2";
                    }
                }
            }

            if (prop.Type == PropertyType.User || prop.Type == PropertyType.UserMulti)
            {
                // User fields take their multi-value flag from the Mult attribute, defaulting to
                // false.
                bool multi = GetNodeAttrBool(fieldNode, "Mult", false);
                prop.AllowMultipleValues = multi;
            }

            // The display name falls back to the internal name when the field defines none.
            if (prop.DisplayName == null)
            {
                prop.DisplayName = prop.Name;
            }

            // AuthoringInfo is appended to the description and the result trimmed. Description
            // "Owner" with AuthoringInfo "(internal)" gives "Owner - (internal)"; a null
            // description gives "- (internal)".
            if (!string.IsNullOrEmpty(prop.AuthoringInfo))
            {
                prop.Description += " - " + prop.AuthoringInfo;
                prop.Description = prop.Description.Trim();
            }
            try
            {
                // The namespace-qualified XPath is used only for SOAP metadata that carries a
                // namespace. Template XML and unqualified nodes use the plain child lookup. Both
                // helpers log and return null on error, so a missing Default leaves
                // DefaultValueSPS null.
                if (!isFromTemplate && fieldNode.OuterXml.IndexOf("xmlns") != -1)
                {
                    prop.DefaultValueSPS = GetNodeValue(fieldNode, "ns:Default", XmlNamespaceContants.SharePointSoap);
                }
                else
                {
                    prop.DefaultValueSPS = GetNodeValue(fieldNode, "Default");
                }
            }
            catch
            {
                // not a problem, no default value
            }

            // choicesDic maps each choice's id part to the full choice text, so a default stored
            // as an id can be replaced by the full choice below.
            Dictionary<string, string> choicesDic = new Dictionary<string, string>();
            XmlElement nChoices = fieldNode["CHOICES"];
            if (nChoices != null)
            {
                List<string> choices = new List<string>();

                // A CHOICES element holding a single text node that is a resource string gets its
                // trimmed text assigned back as InnerXml. That assignment parses the text as
                // markup and changes the caller's field node, and so also the ExtraAttributes
                // stored at the end.
                if ((nChoices.ChildNodes.Count == 1) && (nChoices.ChildNodes[0] is XmlText))
                {
                   
                    string t = nChoices.ChildNodes[0].Value;
                    if (IsResourceString(t))
                    {
                        t = t.Trim();                        
                        nChoices.InnerXml = t;
                    }                   
                }

                // local-name() matches CHOICE children whatever their namespace, so SOAP and
                // template XML are read the same way.
                foreach (XmlNode choice in nChoices.SelectNodes("*[local-name()='CHOICE']"))
                {
                    string s = choice.InnerText;
                    // A choice is indexed only when the separator appears after at least one
                    // character. With duplicate id parts, the later choice replaces the earlier
                    // one in the dictionary, while the list keeps both.
                    int index = s.IndexOf(SP2013Constants.PropertyIDValueSeparator);
                    if (index > 0)
                    {
                        choicesDic[s.Substring(0, index)] = s;
                    }
                    choices.Add(s);
                }

                // A default that equals an id part is replaced by its full choice. For example, a
                // default "2" with a choice of "2", the separator and "Pending" becomes that full
                // choice text. A default that matches no id stays as it was.
                string defaultVal = prop.DefaultValueSPS;
                if (!string.IsNullOrEmpty(defaultVal) && choicesDic.Count > 0)
                {
                    string newDefVal;
                    if (choicesDic.TryGetValue(defaultVal, out newDefVal))
                        defaultVal = newDefVal;
                }

                try
                {
                    // Assignment is guarded because the setter may reject the value; a rejection
                    // is logged and the earlier default remains.
                    prop.DefaultValueSPS = defaultVal;
                }
                catch (Exception exc)
                {
                    Log.WriteLine(MANAGERLOG, "Failed to assign default value for property '{0}'", prop.Name, exc);
                }

                // The choices keep their document order and include entries without a separator.
                prop.Choices = choices.ToArray();
            }

            // Lookup fields read their multi-value flag from Mult, like user fields above.
            if (prop.Type == PropertyType.Lookup || prop.Type == PropertyType.LookupMulti)
            {
                bool multi = GetNodeAttrBool(fieldNode, "Mult", false);
                prop.AllowMultipleValues = multi;
            }
            else if (prop.Type == PropertyType.ModStat)
            {
                // Moderation status fields override any CHOICES read above with the fixed five
                // approval choices, allow fill-in and clear the default.
                prop.DefaultValue = "";
                prop.FillInChoice = true;
                prop.Choices = GetModStatChoices();
            }
            /* Clear child nodes from SOAP metadata nodes */
            XmlNode fieldNodeClone = ClearPropertyExtraAttributes(fieldNode);

            /* set node on fieldNode  */
            prop.ExtraAttributes = fieldNodeClone.OuterXml;
            
            // The returned property carries the field XML, minus DisplayPattern children, as
            // ExtraAttributes.
            return prop;
        }

        /// <summary>
        /// Parses a Vermeer RPC reply given as XHTML. When properties is null, it builds a new
        /// collection with types inferred from each value's type code. Otherwise it only sets
        /// values on the matching existing properties and ignores the rest. Returns false for a
        /// reply containing a status entry or on any exception, and true otherwise.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static bool ExtractPropertiesFromVermeerRPC(string xHtml, ref PropertyCollection properties, int languageId, ushort timeZoneId)
        {
            // props is a StringDictionary, so every name stored in it comes back lowercased when
            // its keys are enumerated below.
            StringDictionary props = new StringDictionary();

            try
            {
                XmlDocument html = new XmlDocument();
                html.LoadXml(xHtml);

                // A reply carrying a "status=" list item is an error reply; the method returns
                // false without logging.
                XmlNode status = html.SelectSingleNode("/html/body/ul/li[starts-with(.,'status=')]");
                if (status != null)
                {
                    return false;
                }
                // translate lowercases only the letters of METAINFO, which is enough to find
                // "meta_info=" written in any letter case.
                XmlNode metaInfoNd = html.SelectSingleNode("//li[starts-with(translate(.,'METAINFO','metainfo'),'meta_info=')]");
                if (metaInfoNd == null)
                {
                    throw new SPRemoteHandlerException("meta-info was not found");
                }

                // The nested list alternates a name item and a value item. The loop below consumes
                // two items per pass, so an odd count throws "has no value".
                XmlNodeList list = metaInfoNd.SelectNodes("ul/li");
                if (list == null || list.Count == 0)
                {
                    throw new SPRemoteHandlerException("no meta-info entries was found");
                }
                IEnumerator e = list.GetEnumerator();
                while (e.MoveNext())
                {
                    XmlNode nd;
                    nd = (XmlNode)e.Current;
                    if (nd == null || nd.InnerText.Length == 0)
                    {
                        throw new SPRemoteHandlerException("Incorrect Property name");
                    }
                    // Trailing characters from StringSplits.NewLineCarrierReturnSpace are trimmed,
                    // then a vti_ name is translated through the case-insensitive map, so
                    // "vti_title" becomes "Title".
                    String propName = nd.InnerText.TrimEnd(StringSplits.NewLineCarrierReturnSpace);
                    if (VtiToSpsPropertyMap[propName] != null)
                    {
                        propName = VtiToSpsPropertyMap[propName];
                    }

                    // The value item is the next entry of the same enumerator, which is how the
                    // pairing is kept.
                    if (!e.MoveNext())
                    {
                        throw new SPRemoteHandlerException("Property '{0}' has no value", propName);
                    }
                    XmlNode valueNode;
                    valueNode = (XmlNode)e.Current;
                    if (valueNode != null)
                    {
                        String val = valueNode.InnerText.TrimEnd(StringSplits.NewLineCarrierReturnSpace);
                        // A later duplicate name overwrites the earlier value, and the key is
                        // lowercased, so "Title" is stored as "title".
                        props[propName] = val;
                    }
                }

                //	IF WE DIDN"T GET THEM BEFORE, GET THEM NOW
                PropertyCollection propArr = new PropertyCollection();

                // Existing properties are indexed by lowercased name to match the lowercased keys
                // of props; with duplicate names the later property wins.
                Hashtable propertiesHashtable = new Hashtable();
                if (properties != null)
                {
                    foreach (Property t in properties)
                    {
                        propertiesHashtable[t.Name.ToLower()] = t;
                    }
                }
                // An LCID the runtime does not know makes the CultureInfo constructor throw, which
                // fails the whole extraction.
                IFormatProvider formatProvider = new System.Globalization.CultureInfo(languageId, true);                

                foreach (string propName in props.Keys)
                {
                    string fieldValue = props[propName];
                    // Each value must start with a two-character type code followed by '|', such
                    // as "SW|Report". Values without the pipe at index 2 are logged and skipped.
                    if (fieldValue.IndexOf('|') != 2)
                    {
                        Log.WriteLine(MANAGERLOG, "ExtractPropertiesFromVermeerRPC - Invalid Value '{0}' for property '{1}'", fieldValue, propName);
                        continue;
                    }
                    // The text after "XX|" is URL-decoded into the value; the code itself is kept
                    // separately to choose the type.
                    string valType = fieldValue.Substring(0, 2);
                    object thisPropValue = Utils.UrlDecode(fieldValue.Substring(3));
                    //if the caller's not interested in any properties, create them
                    if (properties == null)
                    {
                        PropertyType ptPropType;
                        //identify the type according to the encoding of the property value
                        switch (valType[0])
                        {
                            case 'B':
                                ptPropType = PropertyType.Boolean;
                                break;
                            case 'F':
                            case 'T':
                                ptPropType = PropertyType.DateTime;
                                // Error parsing DateTime value '18 Apr 2003 09:14:00 -0000' in ExtractPropertiesFromVermeerRPC
                                try
                                {
                                    // The offset " -0000" is rewritten to " 0000" so it matches
                                    // the literal " 0000" in the exact format. A date that still
                                    // fails to parse is kept as the raw string while the property
                                    // type stays DateTime.
                                    if (thisPropValue.ToString().EndsWith(" -0000"))
                                    {
                                        thisPropValue = thisPropValue.ToString().Replace(" -0000", " 0000");
                                    }
                                    thisPropValue = DateTime.ParseExact(thisPropValue.ToString(), "dd MMM yyyy HH:mm:ss 0000", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
                                }
                                catch (Exception exc)
                                {
                                    Log.WriteLine(MANAGERLOG, "Error parsing DateTime value '{0}' in ExtractPropertiesFromVermeerRPC", thisPropValue, exc);
                                }
                                break;
                            case 'S':
                            case 'V':
                                ptPropType = PropertyType.Text;
                                break;
                            case 'I':
                                ptPropType = PropertyType.Integer;
                                break;
                            default:
                                ptPropType = PropertyType.Text;
                                break;
                        }

                        //create and add the relevant property
                        Property p = new Property(propName, propName, ptPropType, thisPropValue);
                        propArr.Add(p);
                    }

                        //take the properties which were already prepared
                    else
                    {
                        // Packet entries without a matching prepared property are ignored.
                        Property p = (Property)propertiesHashtable[propName.ToLower()];
                        if (p != null)
                        {

                            //fix the properties according to type                            
                            if (p.Type == PropertyType.DateTime)
                            {
                                // Values shorter than four characters, including null, become
                                // DateTime.MinValue.
                                if (thisPropValue == null || thisPropValue.ToString().Length < 4)
                                {
                                    thisPropValue = DateTime.MinValue;
                                }
                                else
                                {
                                    // FormatException during parsing of an input value when LCID1033: DateTime with TimeZone -0000
                                    if (thisPropValue.ToString().EndsWith(" -0000"))
                                    {
                                        thisPropValue = thisPropValue.ToString().Replace(" -0000", " 0000");
                                    }
                                    try
                                    {
                                        // Dates with code T use the fixed invariant format. Other
                                        // codes are parsed with the language's culture and then
                                        // shifted from the list's time zone to UTC through
                                        // FixSP03ListTimeToUTC.
                                        if (valType[0] == 'T')
                                        {
                                            thisPropValue = DateTime.ParseExact(thisPropValue.ToString(), "dd MMM yyyy HH:mm:ss 0000",
                               System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);                                            
                                        }
                                        else
                                        {
                                            thisPropValue = DateTime.Parse(thisPropValue.ToString(), formatProvider, System.Globalization.DateTimeStyles.AdjustToUniversal);
                                            thisPropValue = SPSRemoteUtils.FixSP03ListTimeToUTC(timeZoneId, (DateTime)thisPropValue);
                                        }
                                    }
                                    catch
                                    {
                                        // As DateTime fails to be parsed, we all to parse with local time zone                                    
                                        try
                                        {
                                            // Second attempt without the universal adjustment or
                                            // the time-zone shift; if that also fails, the date
                                            // becomes MinValue.
                                            thisPropValue = DateTime.Parse(thisPropValue.ToString(), formatProvider);
                                        }
                                        catch
                                        {
                                            thisPropValue = DateTime.MinValue;
                                        }
                                    } 
                                }
                            }
                            else if (p.Type == PropertyType.Boolean)
                            {
                                // Only non-empty text is converted to bool; an empty string is
                                // assigned unchanged.
                                if (thisPropValue != null)
                                {
                                    if (thisPropValue.ToString().Length > 0)
                                    {
                                        thisPropValue = Utils.Convert(thisPropValue, typeof(bool));
                                    }
                                }
                            }
                            else if (p.Type == PropertyType.Choice && p.IsLookupOrModStat) //which is also (p.HasChoices && !string.IsNullOrEmpty(fieldValue)) 
                            {
                                // there was a lookup field here - convert its looked up list-item value from ID-only to ID;#TEXT representation
                                string idToken = (thisPropValue != null ? thisPropValue.ToString() : null) + ";#";
                                // A lookup-style choice stores only the id in the packet. The
                                // value is replaced by the first choice starting with "<id>;#", so
                                // id "5" picks "5;#Draft". With no match it becomes the empty
                                // string.
                                thisPropValue = string.Empty;
                                foreach (string choice in p.Choices)
                                {
                                    if (choice.StartsWith(idToken))
                                    {
                                        thisPropValue = choice;
                                        break;
                                    }
                                }
                            }
                            // The converted value is written straight into the caller's property
                            // object.
                            p.Value = thisPropValue;
                        }
                    }
                }
                // The caller's reference is replaced only in create mode; in update mode the
                // existing collection was changed in place.
                if (properties == null)
                {
                    properties = propArr;
                }
            }
            catch (Exception exc)
            {
                // The whole raw packet is written at debug level so a failed parse can be examined
                // from the log.
                Log.WriteLine(LogLevel.Debug, "RPC_Dump_Log", xHtml, exc);
                Log.WriteLine(MANAGERLOG, "FAILED to extract properties from vermeer RPC packet. See RPC_Dump_Log", exc);
                return false;
            }
            return true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static Dictionary<string, string> ExtractPropertiesFromVermeerRPC(string rpcResposne)
        {
            // Each match is "<li>name<li>" followed by any two characters, '|', then the value up
            // to the end of the line. The type code is discarded. A name may span lines because
            // [^<]* also matches line breaks.
            MatchCollection mc = Regex.Matches(rpcResposne, "<li>(?<key>[^<]*)<li>..\\|(?<value>.*)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.CultureInvariant);
            Dictionary<string, string> props = new Dictionary<string, string>();
            foreach (Match m in mc)
            {
                string key = Utils.UrlDecode(m.Groups["key"].Value.TrimEnd(StringSplits.NewLine));
                string val = Utils.UrlDecode(m.Groups["value"].Value.TrimEnd(StringSplits.NewLine));
                // Escaped "\r\n" and "\t" sequences in the text become real line breaks and tabs.
                val = val.Replace("\\r\\n", "\r\n").Replace("\\t", "\t");
                // Dictionary.Add throws on a repeated name, and nothing here catches it, so the
                // caller sees the exception.
                props.Add(key, val);
            }
            return props;
        }

        public static DateTime FixSP03ListTimeToUTC(ushort timeZoneId, DateTime dateTime)
        {
            // Converts a time stored in a list's local zone to UTC for the given zone id; note the
            // argument order differs from the helper's.
            return SPS2003TimeZoneHelper.ConvertToUTC(dateTime, timeZoneId);
        }

        public static DateTime FixSP03ListUtcTimeToLocal(ushort timeZoneId, DateTime dateTime)
        {
            // Inverse of FixSP03ListTimeToUTC, from UTC to the list zone.
            return SPS2003TimeZoneHelper.ConvertToLocal(dateTime, timeZoneId);
        }

        /// <summary>
        /// Returns a Dictionary of lookup value IDs and Names from the lookup field value.
        /// </summary>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        public static Dictionary<int, string> SPLookupValueIdToNameDictionary(string fieldValue)
        {
            // Parses "id;#name" pairs. "1;#Alpha;#2;#Beta" is wrapped to ";#1;#Alpha;#2;#Beta;#",
            // split into 1, Alpha, 2, Beta, and returned as {1: Alpha, 2: Beta}. Null or empty
            // input gives an empty dictionary.
            Dictionary<int, string> valuesDictionary = new Dictionary<int, string>();
            List<string> splitLookupResult = new List<string>();
            if (!string.IsNullOrEmpty(fieldValue))
            {
                // Input already starting with ";#" is used as is; otherwise separators are added
                // at both ends so every item sits between two separators.
                if (!fieldValue.StartsWith(";#"))
                {
                    fieldValue = ";#" + fieldValue + ";#";
                }
                int indexOfNext = 0;
                // i starts past the leading separator and each step jumps past the next one. The
                // loop ends when no further separator exists, so text after the last separator is
                // not collected.
                for (int i = 2; i < fieldValue.Length; i = indexOfNext + 2)
                {
                    indexOfNext = fieldValue.IndexOf(";#", i);
                    if (indexOfNext < 0)
                    {
                        break;
                    }
                    // Two separators in a row yield no item, so empty entries are dropped from the
                    // list.
                    if (indexOfNext > i)// ignore empty strings, only add items with contents
                    {
                        string item = fieldValue.Substring(i, indexOfNext - i);
                        splitLookupResult.Add(item);
                    }
                }
                // Items are consumed in pairs; an odd item left at the end has no name and is
                // ignored.
                for (int i = 0; i < splitLookupResult.Count; i += 2)
                {
                    if (i + 1 > splitLookupResult.Count - 1)
                    {
                        break;
                    }
                    try
                    {
                        // A non-numeric id throws, is logged at debug level and skips just that
                        // pair. For a repeated id, the first name is kept.
                        int id = Int32.Parse(splitLookupResult[i], System.Globalization.CultureInfo.InvariantCulture);
                        //Before adding to the dictionary
                        if (!valuesDictionary.ContainsKey(id))
                        {
                            valuesDictionary.Add(id, splitLookupResult[i + 1]);
                        }
                    }
                    catch
                    {
                        string logMsg = string.Format("Error parsing the Id value in method SPSUtils.SPLookupValueIdToNameDictionary().\n Input string value is {0}",
                            fieldValue.Trim(";#".ToCharArray()));
                        Log.WriteLine(LogLevel.Debug, logMsg);
                    }
                }
            }
            return valuesDictionary;
        }

        public static bool IsSystemProperty(Property prop)
        {
            // The comparison is exact and case-sensitive against the display names that
            // VtiToSpsPropertyMap gives for author, creation date, editor and modification date.
            return
                prop.Name == "Author" ||
                prop.Name == "Created Date" ||
                prop.Name == "Editor" ||
                prop.Name == "Last Modified";
        }

        #endregion
     
        public static string BuildFullUrl(ListItem item)
        {
            // The last separator found from StringSplits.Slashes is replaced by "/". A URL
            // containing none gives -1 here, and the Substring below then throws.
            string fileUrl = item.Url;
            string fileName = fileUrl.Substring(fileUrl.LastIndexOfAny(StringSplits.Slashes) + 1);
            return fileUrl.Substring(0, fileUrl.LastIndexOfAny(StringSplits.Slashes)) + "/" + fileName;
        }

        /// <summary>
        /// Evaluates whether we should perform approve and publish and return the Moderation Status we want the item to be under.
        /// The following rules apply:
        /// 1. Version Historying and Approval On, Preserve Approval Status On - use the approval status
        ///   from the data source, publish only approved items.
        /// 2. Version Historying and Approval On, Preserve Approval Status Off - a major version is approved and published;
        ///   otherwise it's not published, Approved becomes Pending and an unknown status becomes Draft.
        /// 3. Version Historying On, Approval Off - a major version is approved and published, a minor version stays a draft.
        /// 4. Version Historying Off, Approval On - use the approval status from the data source, publish only approved items.
        /// 5. Version Historying and Approval Off - Approved, not published.
        /// </summary>
        protected static void GetApproveAndPublishFlags(ListItem destItem, bool preserveApprovalStatus, Talnelio.Common.SPS2007Handler.TSPModerationStatusType sourceModStat, ref Talnelio.Common.SPS2007Handler.TSPModerationStatusType resultModerationStatus, ref bool publish)
        {
            // Every path below writes both ref outputs, so the values passed in by the caller are
            // always overwritten.
            var spList = destItem.List;
            // Version Historying and Approve Enabled.
            if (spList.EnableMinorVersion)
            {
                if (spList.EnableModeration)
                {
                    // Preserve Approval Status is ON. 
                    // we use the value from the  data source
                    if (preserveApprovalStatus)
                    {
                        // Preserving approval keeps the source status and publishes only when it
                        // is Approved.
                        resultModerationStatus = sourceModStat;
                        publish = resultModerationStatus.Equals(TSPModerationStatusType.Approved); // Should we publish only approved items 
                        return;
                    }
                    // Approval is enabled and Preserve Approval Status is OFF.
                    // we should check if the destination item is a new major version or not
                    if (destItem.IsMajorVersion)
                    {
                        publish = true;
                        resultModerationStatus = TSPModerationStatusType.Approved;
                        return;
                    }
                    // Approval is enabled and Preserve Approval Status is OFF.
                    // and it's not a Major Version. we don't publish
                    publish = false;
                    // A minor version under approval is not published. A source status of Approved
                    // is downgraded to Pending, Unknown becomes Draft, and anything else is kept.
                    switch (sourceModStat)
                    {
                        case TSPModerationStatusType.Approved:
                            {
                                resultModerationStatus = TSPModerationStatusType.Pending;
                            } break;
                        case TSPModerationStatusType.Unknown:
                            {
                                resultModerationStatus = TSPModerationStatusType.Draft;
                            } break;
                        default:
                            {
                                resultModerationStatus = sourceModStat;
                            } break;
                    }
                    return;
                }
                else
                {
                    // No Approval. As default, we take the latest version only, every minor or major version is
                    // flushed by the next one.
                    if (destItem.IsMajorVersion)
                    {
                        // Without approval, a major version is approved and published while a
                        // minor one stays an unpublished draft.
                        publish = true;
                        resultModerationStatus = TSPModerationStatusType.Approved;
                        return;
                    }
                    else
                    {
                        publish = false;
                        resultModerationStatus = TSPModerationStatusType.Draft;
                    }
                }
            }
            else
            {
                // No Version Historying
                if (spList.EnableModeration)
                { // Approval Enabled.
                    // Approval without minor versions keeps the source status and publishes only
                    // approved items, whatever the preserve option says.
                    resultModerationStatus = sourceModStat;
                    publish = sourceModStat.Equals(TSPModerationStatusType.Approved);  // Should we publish only approved items?
                    return;
                }
                else
                {
                    // No Approval and no Version hystory. Take the latest item, approved
                    publish = false;
                    // With neither feature, the item is marked Approved and publish is false.
                    resultModerationStatus = TSPModerationStatusType.Approved;
                }
            }
        }

        /// <summary>
        /// Recalculates the Moderation Status we want the item to be under and sets it on the item's moderation status property.
        /// See GetApproveAndPublishFlags for rules
        /// </summary>
        protected internal static void RecalculateModerationStatus(ListItem destItem)
        {
            try
            {
                // "0" is the starting text when the item has no _ModerationStatus property. A
                // value that is not a string becomes null through the "as" cast.
                string statusVal = "0";

                Property moderationStatusProperty = destItem.GetProperty("_ModerationStatus");
                if (moderationStatusProperty != null)
                {
                    statusVal = moderationStatusProperty.Value as string;
                }

                TSPModerationStatusType sourceModStat = TSPModerationStatusType.Unknown;
                // Utils.EnumTryParse decides whether the text names a status. On failure
                // sourceModStat keeps Unknown.
                if (!Utils.EnumTryParse<TSPModerationStatusType>(statusVal, ref sourceModStat))
                {
                    // An unparsable status turns off the global preserve-approval option. That is
                    // shared Options state, so it stays off for every later call in the process.
                    Options.OptionPreserveApprovalStatus = false;
                }
                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "The moderation status of the Item is: '{0}'", sourceModStat);
                TSPModerationStatusType resultModerationStatus = sourceModStat;
                bool publish = false;
                GetApproveAndPublishFlags(
                    destItem,
                    Options.OptionPreserveApprovalStatus,
                    sourceModStat,
                    ref resultModerationStatus,
                    ref publish);

                // The result is written back as the enum member's name, for example "Pending", on
                // the item's own property object, which GetAdjustedProperties clones afterwards.
                if (moderationStatusProperty != null)
                {
                    moderationStatusProperty.Value = resultModerationStatus.ToString();
                }
                                

            }
            catch (Exception exc)
            {
                // Context is logged and the exception rethrown, so an upload stops when moderation
                // cannot be recalculated.
                Log.WriteLine(MANAGERLOG, "Failure details: Id: {0}, List-id: {1}, Site-Url: {2}.", destItem.Id, destItem.List.ID, destItem.List.ParentSiteUrl, exc);
                throw;
            }
        }

        public static bool IsVtiProperty(Property prop)
        {
            try
            {
                // The name and display name are each checked against both maps without regard to
                // case, so "Title" and "vti_title" both qualify. A null name makes ContainsKey
                // throw, which the catch turns into false.
                return VtiToSpsPropertyMap.ContainsKey(prop.Name) || VtiToSpsPropertyMap.ContainsKey(prop.DisplayName) ||
                       SpsToVtiPropertyMap.ContainsKey(prop.Name) || SpsToVtiPropertyMap.ContainsKey(prop.DisplayName);
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "Exception occurred in IsVtiProperty('{0}')", prop.Name, exc);
                return false;
            }
        }

        /// <summary>
        /// Updates a document's office2007 properties using the dso library
        /// </summary>
        public static void UpdateOffice2007DocumentProperties(string fileName, PropertyCollection properties, bool addMissingProperties)
        {
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Updating Office 2007 properties for document '{0}'{1}", fileName,
                addMissingProperties ? ", and adding missing properties." : ".");
            try
            {
                // Files that TzDso2007.IsOK rejects are left untouched, and the method returns
                // without error.
                if (!TzDso2007.IsOK(fileName))
                {
                    Log.WriteLine(LogLevel.Debug, MANAGERLOG, "'{0}' is not an Office 2007 Storage DocFile", fileName);
                    return;
                }

                Log.WriteLine(LogLevel.Debug, MANAGERLOG, "'{0}' is an OLE Storage DocFile. Trying to update properties.", fileName);

                List<DSO2007FProperty> props = new List<DSO2007FProperty>();

                foreach (Property prop in properties)
                {
                    try
                    {
                        if (prop == null)
                        {
                            continue;
                        }
                        // Built-in properties are written only when they map to a vti_ name, such
                        // as Title or Author.
                        if (prop.BuiltIn && !IsVtiProperty(prop))
                        {
                            continue;
                        }
                        PropertyType ptType = prop.Type;
                        // A null value throws here; the per-property catch logs it and skips only
                        // that property.
                        string val = prop.Value.ToString();
                        TzDso2007.PropertyTypes pt = TzDso2007.PropertyTypes.String;
                        switch (ptType)
                        {
                            case PropertyType.DateTime:
                                // A DateTime value is written as a date in
                                // XmlNamespaceContants.XsDateTimeFormat. A string value is
                                // reformatted the same way but stored as text, and if it does not
                                // parse, the original text is written.
                                if (prop.DirectValue is DateTime)
                                {
                                    val = ((DateTime)prop.DirectValue).ToString(XmlNamespaceContants.XsDateTimeFormat);
                                    pt = TzDso2007.PropertyTypes.Date;
                                }
                                else if (prop.DirectValue is string)
                                {
                                    pt = TzDso2007.PropertyTypes.String;
                                    try
                                    {
                                        DateTime dt = DateTime.Parse(prop.DirectValue as string);
                                        val = dt.ToString(XmlNamespaceContants.XsDateTimeFormat);
                                    }
                                    catch (Exception exc)
                                    {
                                        Log.WriteLine(MANAGERLOG, "Failed to parse DateTime property '{0}' with string type of value '{1}'", prop.Name, val, exc);
                                    }
                                }
                                break;
                            case PropertyType.Boolean:
                                pt = TzDso2007.PropertyTypes.Boolean;
                                // Booleans are written as "1" or "0".
                                val = ((bool)Utils.Convert(prop.DirectValue, typeof(bool))) ? "1" : "0";
                                break;
                            case PropertyType.Counter:
                            case PropertyType.User:
                            case PropertyType.ModStat:
                            case PropertyType.Computed:
                            case PropertyType.Calculated:
                            case PropertyType.File:
                            case PropertyType.Lookup:
                            case PropertyType.Attachments:
                            case PropertyType.Guid:
                            case PropertyType.Recurrence:
                            case PropertyType.CrossProjectLink:
                            case PropertyType.Threading:
                            case PropertyType.Undefined:
                                // Inside the foreach, continue skips to the next property, so
                                // values of these types are never written into the document.
                                continue;
                        }
                        DSO2007FProperty prp = new DSO2007FProperty(prop.Name, pt, val);
                        props.Add(prp);

                    }
                    catch (Exception exc)
                    {
                        Log.WriteLine(MANAGERLOG, "OLEDocument Property Update - Property Conversion Error. Prop: '{0}'", prop == null ? "<null prop>" : prop.Name, exc);
                    }
                }

                // The document is opened only after all conversions; update, save and close run in
                // that order, and any failure is logged and rethrown.
                TzDso2007 dso2007Doc = new TzDso2007(fileName);
                DSO2007FProperty[] properties2Update = props.ToArray();
                dso2007Doc.UpdateProperties(properties2Update, addMissingProperties);
                dso2007Doc.Save();
                dso2007Doc.Close();
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "Failed to update properties in Office Document", exc);
                throw;
            }
        }

        protected static string BuildMetaInfoFromProperties(PropertyCollection props, bool isMoss)
        {
            // Builds entries of the form "name;TT|value;", joined into one string; the trailing
            // semicolon is trimmed at the end.
            string metaInfo = "";
            foreach (Property prop in props)
            {
                if (prop == null)
                    continue;
                // A null value is treated as a string and so falls to the default branch as an
                // empty value.
                Type type = prop.DirectValue == null ? typeof(string) : prop.DirectValue.GetType();
                /*	encode the property name and values as expected by the vermeer rpc	*/
                string propName = WebUtils.UrlEncodeForPost(prop.Name);
                // The map lookup uses the already encoded name, and StringDictionary compares
                // without regard to case.
                if (SpsToVtiPropertyMap[propName] != null)
                {
                    propName = SpsToVtiPropertyMap[propName];
                }

                // When isMoss is true, moderation status properties are left out entirely,
                // including the extra entries appended after the switch.
                if (isMoss && prop.Type == PropertyType.ModStat)
                { // skip the Moderation Status Property. It doesn't update anything and causes
                  // the command to fail-
                }
                else
                {
                    string typeName = type.ToString();
                    switch (typeName)
                    {
                        case "System.String[]":
                            {
                                // A string array becomes one SW entry of escaped ";#"-separated
                                // items, so plain items a and b give name;SW|\;#a\;#b\;#;
                                metaInfo += propName + ";SW|" + @"\;#";
                                String[] sArr = (String[])prop.DirectValue;
                                for (int i = 0; i < sArr.Length; i++)
                                {
                                    string aus = sArr[i];
                                    metaInfo += WebUtils.UrlEncodeForPost(aus) + @"\;#";
                                }
                                metaInfo += ";";

                            }
                            break;
                        case "System.DateTime":
                            {
                                // Dates equal to MinValue are omitted. Others use the invariant
                                // "dd MMM yyyy HH:mm:ss 0000" form, which matches the format
                                // ExtractPropertiesFromVermeerRPC parses.
                                if (prop.DirectValue != null && (DateTime)prop.DirectValue != DateTime.MinValue)
                                {
                                    DateTime dt = (DateTime)prop.DirectValue;
                                    string tmp = dt.ToString("dd MMM yyyy HH:mm:ss 0000", DateTimeFormatInfo.InvariantInfo);
                                    metaInfo += propName + ";TW|" + tmp + ";";
                                }
                            }
                            break;
                        case "Talnelio.Common.SPS2003Handler.Security.SPUser[]":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPGroup[]":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPUser[]":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPGroup[]":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPSecurityEntity[]":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPUser[]":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPSecurityEntity[]":
                            {
                                // PipSupportForGroupSP03
                                metaInfo += propName + ";SW|" + @"\;#";
                                // Security entity arrays write an encoded uid and name pair for
                                // each entity.
                                MSOSPSecurityEntity[] sArr = (MSOSPSecurityEntity[])prop.DirectValue;
                                for (int i = 0; i < sArr.Length; i++)
                                {
                                    MSOSPSecurityEntity user = sArr[i];
                                    metaInfo += WebUtils.UrlEncodeForPost(user.Uid) + @"\;#" + WebUtils.UrlEncodeForPost(user.Name) + @"\;#";
                                }
                                metaInfo += ";";

                            }
                            break;
                        case "Talnelio.Common.SPS2003Handler.Security.SPUserCollection":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPGroupCollection":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPUserCollection":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPGroupCollection":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPSecurityEntityCollection":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPUserCollection":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPSecurityEntityCollection":
                            {
                                // PipSupportForGroupSP03
                                metaInfo += propName + ";SW|" + @"\;#";
                                // Collections write only each user's Sid.
                                MSOSPUserCollection users = (MSOSPUserCollection)prop.DirectValue;
                                foreach (MSOSPUser user in users)
                                {
                                    metaInfo += WebUtils.UrlEncodeForPost(user.Sid) + @"\;#";
                                }
                                metaInfo += ";";

                            }
                            break;
                        case "Talnelio.Common.SPRemoteHandler.MSOSPSecurityEntity":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPSecurityEntity":
                        case "Talnelio.Common.SPS2003Handler.Security.SPUser":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPGroup":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPUser":
                        case "Talnelio.Common.SPRemoteHandler.MSOSPGroup":
                        case "Talnelio.Common.SP2013OnlineHandler.MSOSPUser":
                            {
                                // PipSupportForGroupSP03
                                if (prop.DirectValue is MSOSPSecurityEntity)
                                {
                                    // A single entity is written by its Uid, except for vti_author
                                    // and vti_modifiedby, which get the encoded name. The break
                                    // there exits the switch before the Uid entry is added.
                                    MSOSPSecurityEntity entity = ((MSOSPSecurityEntity)prop.DirectValue);
                                    // added propName == vti_author support for 1.0.0.192 and above
                                    if (propName == "vti_modifiedby" || (propName == "vti_author"))
                                    {
                                        // modified by (editor) has to be string value (uid is GUID)
                                        metaInfo += propName + ";SW|" + WebUtils.UrlEncodeForPost(entity.Name) + ";";
                                        break;
                                    }
                                    metaInfo += propName + ";SW|" + entity.Uid + ";";     
                                } // when we are dealing with business data type of "Person" we have to use string as a data type
                                else if (prop.DirectValue is string && (propName == "vti_modifiedby" || (propName == "vti_author")))
                                {
                                    // A plain string is accepted only for author and editor; any
                                    // other property of these types with a string value writes
                                    // nothing.
                                    metaInfo += propName + ";SW|" + WebUtils.UrlEncodeForPost(prop.Value.ToString()) + ";";
                                }
                                break;
                            }
                        default:
                            {
                                metaInfo += propName + ";SW|" + WebUtils.UrlEncodeForPost(prop.Value != null ? prop.Value.ToString() : string.Empty) + ";";
                                break;
                            }

                    }
                    // A "Version Comment" property also feeds the check-in comment field.
                    if (prop.DisplayName == "Version Comment")
                    {
                        metaInfo += "vti_sourcecontrolcheckincomment;SW|" + WebUtils.UrlEncodeForPost(prop.Value.ToString()) + ";";
                    }
                    // _ModerationStatus is written twice, first by the switch as SW and then here
                    // as SR with its raw value.
                    if (prop.Name == "_ModerationStatus")
                    {
                        string aus = prop.Value.ToString();
                        metaInfo += string.Format("_ModerationStatus;SR|{0};", aus);
                    }
                }
            }
            // Trailing characters from StringSplits.SemiColon are removed from the end of the
            // whole string.
            metaInfo = metaInfo.TrimEnd(StringSplits.SemiColon);
            return metaInfo;
        }

        protected static string GetDocumentParams(string fileUrl, PropertyCollection adjustedProperties)
        {
            // isMoss is false here, so moderation status entries stay in the packet. The result is
            // "[document_name=<encoded url>;meta_info=[...]]".
            string metaInfo = BuildMetaInfoFromProperties(adjustedProperties, false);

            return string.Format(
                "[document_name={0};meta_info=[{1}]]",
                WebUtils.UrlEncodeForPost(fileUrl),
                metaInfo);
        }

        /// <summary>
        /// Checks if the source and destination file sizes are equal, and issues warning if differ
        /// </summary>
        protected static void CheckUploadedFilesize(XmlDocument xmlUploadResult, string sourcePath)
        {
            // The option text is parsed without regard to case; a missing or invalid value leaves
            // Silent as the mode.
            Talnelio.Common.MSOHandler.FileSizeNotificationMode mode = Talnelio.Common.MSOHandler.FileSizeNotificationMode.Silent;
            try
            {
                if (!string.IsNullOrEmpty(Options.OptionFileSizeNotificationMode))
                {
                    mode = (Talnelio.Common.MSOHandler.FileSizeNotificationMode)Enum.Parse(typeof(Talnelio.Common.MSOHandler.FileSizeNotificationMode), Options.OptionFileSizeNotificationMode, true);
                }
            }
            catch
            {
                // invalid enum value, do the default
            }
            // Only None turns the check off; Silent still logs a mismatch, without the warning
            // prefix.
            if (mode == Talnelio.Common.MSOHandler.FileSizeNotificationMode.None)
            {
                return;
            }
            // The reply lists properties as alternating name and value items, as in
            // ExtractPropertiesFromVermeerRPC.
            XmlNodeList li4Props = xmlUploadResult.SelectNodes("/html/body/ul/li/ul/li");
            if (li4Props != null)
            {
                for (int i = 0; i < li4Props.Count; i++)
                {
                    // The bound check makes sure a value item follows the vti_filesize name.
                    if (li4Props[i].InnerText.Trim() == "vti_filesize" && i < li4Props.Count - 1)
                    {
                        string filesizeVal = li4Props[i + 1].InnerText;
                        // The first run of digits is taken, so a value like "IR|20480" gives
                        // 20480.
                        Match match = Regex.Match(filesizeVal, @"\d+", (RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace));
                        if (match.Value.Length > 0)
                        {
                            long sentFileSize = long.Parse(match.Value);
                            FileInfo fi = new FileInfo(sourcePath);
                            // The local file must still exist here; UploadDocumentFPSE calls this
                            // before it deletes the source file.
                            if (fi.Length == sentFileSize)
                            {
                                return;
                            }
                            Log.WriteLine(MANAGERLOG, mode == Talnelio.Common.MSOHandler.FileSizeNotificationMode.Silent ? "Uploaded FileSize ({0}) is different from the original FileSize ({1}). Source: '{2}'" : "WARNING!!!! - Uploaded FileSize ({0}) is different from the original FileSize ({1}). Source: '{2}'", sentFileSize, fi.Length, sourcePath);
                            return;
                        }
                        Log.WriteLine(MANAGERLOG, "In CheckUploadedFileSize - No matches in Regex! vti_filesize: '{0}'", filesizeVal);
                        return;
                    }
                }

            }
        }

        /// <summary>
        /// Gets the ID of a FILE UPLOADED VIA FPSE ONLY!!! 
        /// Do not use this for other situations, since it's sending a
        /// SOAP request.
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="itemUrl"></param>
        /// <returns></returns>
        public static string GetListItemIdByUrl(string siteUrl, string itemUrl)
        {
            // Asks the SiteData service to split the URL into web, list and item parts. Only the
            // item id is used, and a false result or a null id throws.
            Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Trying to get the ID of List Item with URL: '{0}'", itemUrl);
            string strWeb;
            string strList;
            string strQuery;
            string strItemId;
            Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs.SiteData siteData = new Talnelio.Common.SPWebServicesHelper.SPS2003SiteDataWs.SiteData(siteUrl, true);
            bool b = siteData.GetURLSegments(itemUrl, out strWeb, out strList, out strQuery, out strItemId);
            if (!b)
            {
                throw new SPRemoteHandlerException("FAILED GetSPSDocId for Item '{0}' - GetURLSegments returned FALSE", itemUrl);
            }
            if (strItemId == null)
            {
                throw new SPRemoteHandlerException("FAILED GetSPSDocId for Item '{0}' - ItemID is NULL", itemUrl);
            }
            return strItemId;
        }

        internal static string UploadDocumentFPSE(string sourceBinaryFilePath, ListItem destItem, bool useOldRequestMethod, int timeOut, string sourceEcmType, out int docId)
        {
            // docId stays -1 unless the upload and the id lookup both succeed.
            Log.WriteStatLine("[PerfLog]: UploadDocumentFPSE Start");
            docId = -1;
            string fileUrl = BuildFullUrl(destItem);
            string serviceName = destItem.List.ParentSiteUrl;

            // The authenticated context is used only for resolving lookup values while adjusting
            // properties; the upload itself goes through WebUtils with the default network
            // credentials.
            var clientContext = Talnelio.SP2013Online.Utils.Admin.GetAuthenticatedClientContext(serviceName);

            WebUtils wu = new WebUtils(CredentialCache.DefaultNetworkCredentials, null);
            string targetFileUrl = WebUtils.UrlToFileUrl(fileUrl, destItem.List.ParentSiteUrl);
            // This flag is not changed below, so the source file is deleted after every upload
            // attempt that gets past the URI check. Callers must pass a file they are willing to
            // lose.
            bool deleteTempFileWhenDone = true;

            try
            {
                // A relative path fails here and is rethrown before the try with the delete, so in
                // that case the source file stays on disk.
                new Uri(sourceBinaryFilePath);
            }
            catch (Exception exc)
            {
                Log.WriteLine(MANAGERLOG, "Invalid Source Url: '{0}'\r\nURL probably doesn't exist or it's a relative path\r\nCheck the existence of the file.", sourceBinaryFilePath, exc);
                throw;
            }
            //Get version comment of the destination ListItem
            string vComment;
            // Moderation status is recalculated and properties are cloned and adjusted before the
            // packet is built; the version comment comes from the same pass.
            PropertyCollection adjustedProperties = GetAdjustedProperties(destItem, sourceEcmType, clientContext, out vComment);
            string versionComment = vComment;

            string metaInfo = GetDocumentParams(targetFileUrl, adjustedProperties);
            XmlDocument xReturn;
            try
            {
                // put_option "overwrite,migrationsemantics" replaces an existing document. The
                // document parameter carries the meta_info packet from GetDocumentParams.
                if (!useOldRequestMethod)
                {
                    // will assure that the strings are encoded according to RFC1945 as % charecters 
                    xReturn = wu.CallFPSEMethod4UploadWithWebUrl(sourceBinaryFilePath, fileUrl, serviceName, targetFileUrl, timeOut, new FPSEParam("service_name", WebUtils.UrlEncodeForPost(serviceName.Trim())),
                        new FPSEParam("document", metaInfo),
                        new FPSEParam("put_option", "overwrite,migrationsemantics"),
                        new FPSEParam("comment", WebUtils.UrlEncodeForPost(versionComment)),
                        new FPSEParam("keep_checked_out", "false"));
                }
                else
                {
                    // will assure that the strings are encoded according to RFC1945 as % charecters 
                    FileStream fs = File.OpenRead(sourceBinaryFilePath);
                    // The older path reads the whole file into memory; the int cast limits it to
                    // files under 2 GB.
                    int fileLen = (int)fs.Length;
                    byte[] fileData = new byte[fileLen];
                    fs.Read(fileData, 0, fileLen);
                    fs.Close();
                    xReturn = wu.CallFPSEMethodXML(fileUrl, "put document",
                        new FPSEParam("service_name", WebUtils.UrlEncodeForPost(serviceName.Trim())),
                        new FPSEParam("document", metaInfo),
                        new FPSEParam("put_option", "overwrite,migrationsemantics"),
                        new FPSEParam("comment", WebUtils.UrlEncodeForPost(versionComment)),
                        new FPSEParam("keep_checked_out", "false"), fileData);
                }
                // The size check runs before the finally block deletes the source file, which is
                // what lets it read the local length.
                CheckUploadedFilesize(xReturn, sourceBinaryFilePath);
            }
            finally
            {
                // make sure we delete temporary files
                try
                {
                    // Deletion failures are only logged at debug level, so they never hide the
                    // upload's own result or exception.
                    if (deleteTempFileWhenDone && File.Exists(sourceBinaryFilePath))
                    {
                        File.Delete(sourceBinaryFilePath);
                    }
                }
                catch (Exception exc)
                {
                    Log.WriteLine(LogLevel.Debug, MANAGERLOG, "Failed to delete temp file '{0}'", sourceBinaryFilePath ?? "<null>", exc);
                }
            }

            // We've succeeded. extract and set up the extracted new file ID
             XmlNode xFail = xReturn.SelectSingleNode("/html/body/ul/li[starts-with(.,'status=')]");
            // A reply with a non-zero "status=" is turned into an exception carrying its msg text.
            // A status that is not a number makes Int32.Parse throw.
            if (xFail != null)
            {
                string status = xFail.InnerText.Substring("status=".Length).Trim();
                if (Int32.Parse(status) != 0)
                {
                    XmlNode xMsg = xReturn.SelectSingleNode("/html/body/ul/li[starts-with(.,'msg=')]");
                    string msg = "Unknown error";
                    if (xMsg != null)
                    {
                        msg = xMsg.InnerText.Substring("msg=".Length).Trim();
                    }
                    // This one status code, with a message containing both 260 and 128, is
                    // reported as a too-long URL.
                    if (status == "589928" && msg.IndexOf("260") != -1 && msg.IndexOf("128") != -1)
                    {
                        throw new SPRemoteHandlerException("The URL is too long !!! {0} ", msg);
                    }
                    throw new SPRemoteHandlerException(msg);
                }
            }
                       


            // The new item's id is fetched with a separate SOAP call on the
            // special-character-encoded URL.
            string strItemId = GetListItemIdByUrl(destItem.List.ParentSiteUrl, WebUtils.EncodeUrlForSpecialCharacters(fileUrl));
            // A non-numeric id fails the upload even though the document was already written.
            if (!Int32.TryParse(strItemId, out docId))
            {
                throw new SPRemoteHandlerException("Failed to get the ID of the newly created document. {0}", strItemId ?? "<NULL>");
            }
            // Reflect the new ID
            destItem.Url = fileUrl;
            Log.WriteStatLine("[PerfLog]: UploadDocumentFPSE End");
            // Returns the raw XML of the upload reply.
            return xReturn.OuterXml;
        }

        public static PropertyCollection GetAdjustedProperties(ListItem destItem, string sourceEcmType, ClientContext clientContext, out string versionComment)
        {            
            // Runs first so the item's own _ModerationStatus holds the recalculated value before
            // the properties are cloned.
            RecalculateModerationStatus(destItem);
           
            /* adjust my internal property objects to accommodate SOAP calls */
            PropertyCollection props = new PropertyCollection(destItem.Properties.Count);
                        
            // Each property is cloned, so the changes below leave destItem.Properties untouched.
            for (int i = 0; i < destItem.Properties.Count; i++)
            {
                Property propertyCopy = (Property)destItem.Properties[i].Clone();
                props.Add(propertyCopy);
            }
            // The site's users and groups are loaded once per call and shared by all user fields
            // below.
            MSOSPSecurityEntityCollection users = MSOSPSecurityEntityCollection.GetSecurityEntityCollectionFromSite(destItem.List.ParentSiteUrl);
            versionComment = destItem.VersionComments;

            //If some pair of columns has been already processed then we don't need to process it again              
            Dictionary<String, Object> processedColumnPairs = new Dictionary<String, Object>();

            foreach (Property literalProp in props)
            {
                // The item's own version comment wins; the "Version Comment" property is used only
                // when that is empty.
                if (String.IsNullOrEmpty(versionComment) && literalProp.DisplayName == "Version Comment")
                {
                    versionComment = literalProp.Value.ToString();
                }
                if (literalProp.DirectValue is DateTime &&
                    (DateTime)literalProp.DirectValue != DateTime.MinValue)
                {
                    literalProp.Value = ((DateTime)literalProp.DirectValue);
                }
                // A single-value user field holding a login name is replaced by the matching
                // entity. A group is accepted only when the field allows people and groups, and an
                // unmatched name keeps the original string.
                if (literalProp.Type == PropertyType.User && !literalProp.AllowMultipleValues && literalProp.Value != null && literalProp.Value is string && !String.IsNullOrEmpty(literalProp.Value.ToString()) && users != null)
                {
                    bool isPeopleAndGroups = literalProp.UserSelectionMode == UserSelectionMode.PeopleAndGroups;
                    MSOSPSecurityEntity user = users.FindSPSecurityEntityByLoginName(literalProp.Value as string);
                    //PipSupportForGroupSP03 ser should be allowed only select user, not select group
                    if (user != null && (isPeopleAndGroups || !(user is MSOSPGroup)))
                    {
                        //self-assign to the blank space
                        literalProp.DirectValue = user;
                    }
                }
                else if (literalProp.Type == PropertyType.UserMulti || literalProp.Type == PropertyType.User)
                {
                    // Multi-value user fields, and user fields not handled above, turn a string
                    // array into an array of matched entities. Unmatched names are dropped, so no
                    // matches give an empty array.
                    if (users != null && literalProp.DirectValue is string[] && ((string[])literalProp.DirectValue).Length > 0)
                    {
                        //Self correcting part - making sure that all user fields are with the right format.
                        MSOSPSecurityEntityCollection finalUsers = new MSOSPSecurityEntityCollection();
                        foreach (string displayName in literalProp.DirectValue as string[])
                        {
                            MSOSPSecurityEntity user = users.FindSPSecurityEntityByLoginName(displayName);
                            if (user != null)
                            {
                                //self-assign to the blank space
                                finalUsers.Add(user);
                            }
                        }
                        literalProp.DirectValue = finalUsers.ToArray();
                    }
                }
                // A moderation status choice such as "2;#Pending" keeps only "2". The n > 0 test
                // leaves a value that starts with ";#" as it was.
                if (literalProp.Type == PropertyType.Choice && literalProp.IsModStat)
                {
                    // moderation status fix: keep only the id in front of ";#"
                    string modStatValue = literalProp.Value as string;
                    if (!string.IsNullOrEmpty(modStatValue))
                    {
                        int n = modStatValue.IndexOf(";#");
                        if (n > 0)
                        {
                            // fix it
                            literalProp.Value = modStatValue.Substring(0, n);
                        }
                    }
                }
                else if (literalProp.Type == PropertyType.Note)
                {
                    // Wiki page content is run through the HTML fixer for the source type, then
                    // its links are rewritten as wiki links.
                    if (literalProp.Id == TSPBuiltInFieldId.WikiField && !String.IsNullOrEmpty(literalProp.Value as string))
                    {
                        string s;
                        DERemoteUtilityInternal.TryFixHtml(literalProp.Value.ToString(), sourceEcmType, null, destItem.List.ParentSiteUrl, out s);
                        literalProp.Value = HtmlFixer.ConvertHtmlLinkToWikiLink(s);
                    } //+0.1.2.2 check if it's processed before
                    else if (processedColumnPairs != null && processedColumnPairs.ContainsKey(literalProp.DisplayName))
                    {
                        //Assign the value once you've found a match
                        literalProp.Value = processedColumnPairs[literalProp.DisplayName];
                    }
                    else
                    {
                        // Note columns carrying managed metadata text are companions of a lookup.
                        // The lookup named like the note without "_0" (every occurrence of "_0" is
                        // removed) is found, and the value is computed from it. If the lookup came
                        // first in the collection, processedColumnPairs already supplied the value
                        // above. Any exception in this branch is swallowed and leaves the note
                        // unchanged.
                        try
                        {
                            Property originalProp = props.GetPropertyByName(literalProp.DisplayName.Replace("_0", String.Empty));
                            if (originalProp != null)
                            {
                                if (originalProp.Type == PropertyType.Lookup || originalProp.Type == PropertyType.LookupMulti)
                                {
                                    if (originalProp.IsManagedMetadata)
                                    {
                                        if (originalProp.Type == PropertyType.Lookup)
                                        {
                                            // A single term value containing '|' becomes the note
                                            // value. ";*" separators become ";#", and a value
                                            // without ";#" is prefixed "-1;#", so "Sales|abc"
                                            // gives "-1;#Sales|abc". When the lookup has no such
                                            // value, its default is used if that contains '|'.
                                            if (originalProp.Value != null && !originalProp.Value.ToString().Equals(String.Empty) && originalProp.Value.ToString().IndexOf('|') > 0)
                                            {
                                                if (originalProp.Value.ToString().IndexOf(";*") >= 0)
                                                {
                                                    literalProp.Value = originalProp.Value.ToString().Replace(";*", ";#");
                                                }
                                                else if (originalProp.Value.ToString().IndexOf(";#") < 0)
                                                {
                                                    literalProp.Value = "-1;#" + originalProp.Value;
                                                }
                                            }
                                            else if (originalProp.DefaultValue.ToString().IndexOf('|') > 0)
                                            {
                                                literalProp.Value = originalProp.DefaultValue;
                                            }
                                        }
                                        else
                                        {
                                            // A multi-term source array is joined as "-1;#term;#"
                                            // per value with the trailing ';' and '#' trimmed, so
                                            // A|1 and B|2 give "-1;#A|1;#-1;#B|2".
                                            StringBuilder sb = new StringBuilder();
                                            if (originalProp.Value != null && !originalProp.Value.ToString().Equals(String.Empty) && originalProp.Value is string[])
                                            {
                                                foreach (string value in originalProp.Value as string[])
                                                {
                                                    if (!value.Equals(String.Empty) && value.IndexOf('|') > 0)
                                                    {
                                                        sb.Append("-1;#" + value);
                                                        sb.Append(";#");
                                                    }
                                                    else if (originalProp.DefaultValue.ToString().IndexOf('|') > 0)
                                                    {
                                                        sb.Append(literalProp.DefaultValue);
                                                        sb.Append(";#");
                                                    }
                                                }
                                                if (!String.IsNullOrEmpty(sb.ToString()))
                                                {
                                                    string finalValue = sb.ToString().TrimEnd(';', '#');
                                                    literalProp.Value = finalValue;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                        catch
                        {
                            // Not part of Taxonomy, migrate ECM 2.1 Architecture handled Metadata, that will remain as it was
                            //   in the source list and become regular Lookup or LookupMulti.
                        }
                    }
                }
                // Lookups are rewritten into the form the upload expects. Managed metadata values
                // also record the result in processedColumnPairs so their companion note column
                // can reuse it.
                if (literalProp.Type == PropertyType.Lookup || literalProp.Type == PropertyType.LookupMulti)
                {
                    if (literalProp.IsManagedMetadata)
                    {
                        if (literalProp.Type == PropertyType.Lookup)
                        {
                            // Same single-term rules as the note branch. The first value recorded
                            // under "<display name>_0" is kept and later ones are not stored.
                            if (literalProp.Value != null && !literalProp.Value.ToString().Equals(String.Empty) && literalProp.Value.ToString().IndexOf('|') > 0)
                            {
                                if (literalProp.Value.ToString().IndexOf(";*") >= 0)
                                {
                                    literalProp.Value = literalProp.Value.ToString().Replace(";*", ";#");
                                    if (!processedColumnPairs.ContainsKey(literalProp.DisplayName + "_0"))
                                    {
                                        processedColumnPairs[literalProp.DisplayName + "_0"] = literalProp.Value;
                                    }
                                }
                                else if (literalProp.Value.ToString().IndexOf(";#") < 0)
                                {
                                    literalProp.Value = "-1;#" + literalProp.Value;
                                    if (!processedColumnPairs.ContainsKey(literalProp.DisplayName + "_0"))
                                    {
                                        processedColumnPairs[literalProp.DisplayName + "_0"] = literalProp.Value;
                                    }
                                }
                            }
                            else if (literalProp.DefaultValue != null && literalProp.DefaultValue.ToString().IndexOf('|') > 0)
                            {
                                // Without a usable value, a default containing '|' is used and
                                // recorded the same way.
                                literalProp.Value = literalProp.DefaultValue;

                                if (!processedColumnPairs.ContainsKey(literalProp.DisplayName + "_0"))
                                {
                                    processedColumnPairs[literalProp.DisplayName + "_0"] = literalProp.DefaultValue;
                                }
                            }
                        }
                        else
                        {
                            // Terms lacking '|' are replaced by the field default only when that
                            // default contains '|'; otherwise they are dropped.
                            StringBuilder sb = new StringBuilder();
                            if (literalProp.Value != null && !literalProp.Value.ToString().Equals(String.Empty) && literalProp.Value is string[])
                            {
                                foreach (string value in literalProp.Value as string[])
                                {
                                    if (!value.Equals(String.Empty) && value.IndexOf('|') > 0)
                                    {
                                        sb.Append("-1;#" + value);
                                        sb.Append(";#");
                                    }
                                    else if (literalProp.DefaultValue != null && literalProp.DefaultValue.ToString().IndexOf('|') > 0)
                                    {
                                        sb.Append(literalProp.DefaultValue);
                                        sb.Append(";#");
                                    }
                                }
                                {
                                    // An empty result leaves the original array value in place and
                                    // records nothing.
                                    string finalValue = sb.ToString().TrimEnd(';', '#');
                                    if (!string.IsNullOrEmpty(finalValue))
                                    {
                                        literalProp.Value = finalValue;
                                        // For the TaxKeyword field, the value is recorded under
                                        // its internal name plus "TaxHTField" instead of the
                                        // display name plus "_0".
                                        if (String.Compare(literalProp.OrigName, "TaxKeyword", true) == 0)
                                        {
                                            if (!processedColumnPairs.ContainsKey(literalProp.OrigName + "TaxHTField"))
                                            {
                                                processedColumnPairs[literalProp.OrigName + "TaxHTField"] = finalValue;
                                            }
                                        }
                                        else if (!processedColumnPairs.ContainsKey(literalProp.DisplayName + "_0"))
                                        {
                                            processedColumnPairs[literalProp.DisplayName + "_0"] = finalValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (literalProp.Type == PropertyType.Lookup)
                    {
                        if (literalProp.Value != null && !literalProp.Value.ToString().Equals(String.Empty))
                        {
                            // "Self" means the lookup points at the destination list, so that
                            // list's id is used.
                            string listId = literalProp.GetIdOfListLookingAt();
                            if (listId == "Self")
                            {
                                listId = destItem.List.ID.ToString();
                            }
                            // The source value is resolved against the target list through the
                            // client context, giving the value the destination expects.
                            literalProp.Value = DERemoteUtilityInternal.GetResolvedLookupValue(clientContext, listId, literalProp.Value.ToString());
                        }
                    }
                    else
                    {
                        // Lookup multi
                        if (literalProp.Value != null && literalProp.Value is string[])
                        {
                            // Each element of a string-array value is resolved separately, then
                            // the results are joined with ";#". A value that is not a string array
                            // is left as it is.
                            List<string> lookupMulti = new List<string>();
                            string listId = literalProp.GetIdOfListLookingAt();
                            if (listId == "Self")
                            {
                                listId = destItem.List.ID.ToString();
                            }
                            foreach (string valLg in literalProp.Value as string[])
                            {
                                lookupMulti.Add(DERemoteUtilityInternal.GetResolvedLookupValue(clientContext, listId, valLg));
                            }
                            literalProp.Value = string.Join(";#", lookupMulti.ToArray());
                        }
                    }

                }
            }
            // Returns the adjusted clones; of the item's own properties only _ModerationStatus was
            // changed.
            return props;
        }
    }
}
