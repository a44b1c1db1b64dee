/*
 * Handles InfoPath form templates (XSN files) stored in SharePoint, and records which content type
 * each converter type maps to. One path browser-enables a template through the farm's Forms
 * Service under elevated privileges. Another path unpacks an XSN, which is a CAB archive, into a
 * temp folder, retargets template.xml and manifest.xsf at a new site, web, list and submit
 * location, then packs the result back into a temp file. The converter-to-content-type mapping
 * lives as a serialized dictionary in the web property bag; each mapped content type is checked
 * against a "defaultCT" XML document that WriteDictionaryToXmlDocument writes and
 * TryGetXmlDocumentEntry reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.IO;

using System.Xml;
using System.Web;
using System.Text.RegularExpressions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;

using HtmlAgilityPack;
using Microsoft.Office.InfoPath.Server.Administration;

using Talnelio.Common;

internal class FormTemplateHelper
{
    /// <summary>
    /// Returns true when the file is already browser-enabled or converts without failures;
    /// otherwise returns false and puts the converter output or exception text in failureMessage.
    /// </summary>
    internal static bool TryEnableFormTemplateBrowser(SPFile targetFile, out string failureMessage)
    {
        failureMessage = string.Empty;
        bool isSucceded = true;

        try
        {
            // Exceptions thrown inside the elevated delegate, including the one built from
            // converter messages, propagate out of RunWithElevatedPrivileges and reach the catch
            // below.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                // Gets the farm's FormsService instance registered under the empty name.
                FormsService currentFormsService = SPFarm.Local.Services.GetValue<FormsService>(string.Empty);
                // Only templates that are not yet browser-enabled are converted, so calling this
                // twice on the same file performs no second conversion.
                if (!currentFormsService.IsUserFormTemplateBrowserEnabled(targetFile))
                {
                    ConverterMessageCollection convertserMessages = currentFormsService.BrowserEnableUserFormTemplate(targetFile);
                    if (convertserMessages.ContainsFailure)
                    {
                        StringBuilder sbConverterMessages = new StringBuilder();
                        foreach (Microsoft.Office.InfoPath.Server.Administration.ConverterMessage singleMessage in convertserMessages)
                        {
                            // Each message is appended through a configured format string, with
                            // the short message as argument 0 and the detailed message as argument
                            // 1.
                            sbConverterMessages = sbConverterMessages.AppendFormat(
                                Utils.GetConfigValue("filetypesareaandheaderfmt"),
                                singleMessage.ShortMessage,
                                singleMessage.DetailedMessage);
                        }

                        // Throwing here turns a conversion that reported failures into the false
                        // return, with the concatenated messages as failureMessage.
                        throw new Exception(sbConverterMessages.ToString());
                    }
                }

                isSucceded = true;
            });
        }
        catch (Exception ex)
        {
            failureMessage = ex.Message;
            isSucceded = false;

            // targetFile is read again here only to log its name and URL with the exception.
            Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), targetFile.Name, targetFile.Url, ex);
        }

        return isSucceded;
    }

    /// <summary>
    /// Takes the XSN bytes, retargets them and returns through xsnOutput the path of a temp file
    /// that holds the result; the caller owns that file. Returns true whenever no exception
    /// escapes. If CAB generation or the final copy fails, the file still holds the original bytes.
    /// </summary>
    internal static bool RepackageTemplate(byte[] xsnPath, string targetSiteUrl, string targetWebUrl, string targetCTName, string targetListGuid, out string xsnOutput)
    {
        // GetTempFileName creates an empty file, for example "...\Temp\tmpA1B2.tmp". Its path
        // serves both as the input archive and as the final output.
        xsnOutput = System.IO.Path.GetTempFileName();

        try
        {
            Utils.WriteAllBytes(xsnOutput, xsnPath); // create temporary resource

            {
                const string xsnTemplateXmlName = "template.xml";

                Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtstart"), targetWebUrl, targetCTName, targetListGuid, targetSiteUrl);

                // For the example path this is "tmpA1B2.tmp". It later names the regenerated CAB
                // inside the work folder.
                string templateXmlDirectory = System.IO.Path.GetFileName(xsnOutput);
                // For the example path this is "...\Temp\tmpA1B2", a work folder named after the
                // temp file without its extension.
                string templateXmlDirectoryFullPath = System.IO.Path.GetTempPath() + System.IO.Path.GetFileNameWithoutExtension(xsnOutput);

                // Despite its name, the flag is 0 when the folder already exists. In that case the
                // folder is deleted with its contents so the extraction starts from an empty
                // folder.
                int isExtractedAlready = 0;

                if (!System.IO.Directory.Exists(templateXmlDirectoryFullPath))
                    isExtractedAlready = 1;

                if (isExtractedAlready == 0)
                {
                    System.IO.Directory.Delete(templateXmlDirectoryFullPath, true);
                }

                System.IO.Directory.CreateDirectory(templateXmlDirectoryFullPath);


                // extract CAB content
                using (CabHandler.CabFileExtractor cabFileExtractor = new CabHandler.CabFileExtractor())
                {
                    // Unpacks every file of the XSN, including template.xml and manifest.xsf, into
                    // the work folder.
                    cabFileExtractor.ExtractFiles(xsnOutput, templateXmlDirectoryFullPath);
                }

                Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtmsg"), targetWebUrl);

                // patch the template.xml
                string xsnTemplateXml = System.IO.Path.Combine(templateXmlDirectoryFullPath, xsnTemplateXmlName);

                XmlDocument templateXml = new XmlDocument();
                // With no resolver, no external resources referenced by the document are fetched
                // while it loads.
                templateXml.XmlResolver = null;
                templateXml.Load(xsnTemplateXml);

                XmlElement xmlDocElem = templateXml.DocumentElement;

                // The prefixes registered here are what the configured XPath expressions below can
                // use.
                XmlNamespaceManager xmlNamespaceMgr = new XmlNamespaceManager(templateXml.NameTable);
                xmlNamespaceMgr.AddNamespace("Definitions", "http://schemas.microsoft.com/office/infopath/2003/solutionDefinition");
                xmlNamespaceMgr.AddNamespace("xsf", "http://schemas.microsoft.com/office/infopath/2003/solutionDefinition/extensions");

                // business logic as attribute which should be removed if exists
                if (xmlDocElem.Attributes["allowExternalSubmitOnly"] != null)
                {
                    // These root attributes are dropped whenever they are present.
                    xmlDocElem.RemoveAttribute("allowExternalSubmitOnly");
                }

                if (xmlDocElem.Attributes["changed"] != null)
                {
                    xmlDocElem.RemoveAttribute("changed");
                }

                if (xmlDocElem.Attributes["formVersion"] != null)
                {
                    xmlDocElem.RemoveAttribute("formVersion");
                }

                // Stays empty unless the root's submitConnection is rewritten. The manifest.xsf
                // step further down runs only when this is non-empty.
                string submitConnectionForReplace = string.Empty;
                if (xmlDocElem.Attributes["submitConnection"] != null)
                {
                    // Splitting on "?" with empty entries removed turns "?a:b:c" into one piece,
                    // "a:b:c". Only that single-piece form is rewritten.
                    string[] attribData = xmlDocElem.Attributes["submitConnection"].Value.Split(
                        new string[] { "?" },
                        StringSplitOptions.RemoveEmptyEntries);

                    if (attribData.Length == 1)
                    {
                        string[] values = attribData[0].Split(Talnelio.Common.StringSplits.Colon);

                        string siteUrlWithoutSPSite = values[0];

                        // reconstruct submitConnection value and replace with the new target site url value
                        if (string.Compare(siteUrlWithoutSPSite, targetCTName, true) != 0)
                        {
                            // The first colon-separated part is replaced only when it differs from
                            // targetCTName, ignoring case.
                            values[0] = targetCTName;

                            // For "?old:x" and a target of "new", the result is "?new:x:" followed
                            // by the current UTC time as MM_dd_yyyy_HH_mm_ss.
                            submitConnectionForReplace = "?" + String.Join(":", values)
                                + ":" + DateTime.UtcNow.ToString("MM_dd_yyyy_HH_mm_ss");

                            xmlDocElem.Attributes["submitConnection"].Value = submitConnectionForReplace;

                            Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("submitconnupdated"),
                                targetWebUrl,
                                siteUrlWithoutSPSite,
                                submitConnectionForReplace);
                        }
                    }

                }

                string nodeXPath = Utils.GetConfigValue("xsnlistnodexpath");
                // Each attribute on the configured list node is overwritten only if it already
                // exists; missing attributes are not added. If the node is absent, this whole step
                // is skipped.
                XmlNode listNode = xmlDocElem.SelectSingleNode(nodeXPath, xmlNamespaceMgr);
                if (listNode != null)
                {
                    if (listNode.Attributes[Utils.GetConfigValue("xsnsiteattr")] != null)
                    {
                        listNode.Attributes[Utils.GetConfigValue("xsnsiteattr")].Value = targetSiteUrl;
                    }

                    if (listNode.Attributes[Utils.GetConfigValue("xsnwebattr")] != null)
                    {
                        listNode.Attributes[Utils.GetConfigValue("xsnwebattr")].Value = targetWebUrl;
                    }

                    if (listNode.Attributes["submitConnection"] != null)
                    {
                        listNode.Attributes["submitConnection"].Value = targetCTName;
                    }

                    if (listNode.Attributes[Utils.GetConfigValue("xsnlistattr")] != null)
                    {
                        listNode.Attributes[Utils.GetConfigValue("xsnlistattr")].Value = targetListGuid;
                    }

                    if (listNode.Attributes[Utils.GetConfigValue("xsnstateattr")] != null)
                    {
                        listNode.Attributes[Utils.GetConfigValue("xsnstateattr")].Value = Utils.GetConfigValue("xsnstatevalue");
                    }
                }

                nodeXPath = Utils.GetConfigValue("xsnsubmitnodexpath");
                XmlNode submitNode = xmlDocElem.SelectSingleNode(nodeXPath, xmlNamespaceMgr);
                if (submitNode != null)
                {
                    if (submitNode.Attributes[Utils.GetConfigValue("xsnsubmiturlattr")] != null)
                    {
                        submitNode.Attributes[Utils.GetConfigValue("xsnsubmiturlattr")].Value = targetCTName;
                        Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("submiturlupdated"), targetWebUrl, targetCTName);
                    }
                }

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings
                {
                    Indent = true,
                    NewLineChars = Environment.NewLine
                };

                // Saving template.xml must happen before the same XmlDocument is reloaded with
                // manifest.xsf below; otherwise the template edits would be lost.
                using (XmlWriter xmwWriter = XmlWriter.Create(xsnTemplateXml, xmlWriterSettings))
                {
                    templateXml.Save(xmwWriter);

                    Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtmsg1"), targetWebUrl);
                }

                // Save updated file on disk
                if (!string.IsNullOrEmpty(submitConnectionForReplace))
                {
                    string manifestXml = Path.Combine(templateXmlDirectoryFullPath, "manifest.xsf");
                    templateXml.Load(manifestXml);

                    // Looks for the top-level mso-infoPath-remote-submit-connection processing
                    // instruction in the manifest.
                    XmlProcessingInstruction productionUrl = (XmlProcessingInstruction)templateXml.SelectSingleNode("/processing-instruction('mso-infoPath-remote-submit-connection')");

                    if (productionUrl != null)
                    {
                        if (!string.IsNullOrEmpty(productionUrl.Value))
                        {
                            // The lazy capture takes the quoted DocLibURL value. That value may
                            // contain word characters, commas, dots, colons, slashes, backslashes,
                            // spaces and hyphens.
                            Match match = Regex.Match(productionUrl.Value, @"DocLibURL=\""(?<VerView>[\w,\.,:,/,\, ,\-]+?)\""");
                            if (match.Groups["VerView"].Success)
                            {
                                string url = match.Groups["VerView"].Value;

                                // Replace changes every occurrence of the captured URL in the
                                // instruction, not only the DocLibURL one.
                                productionUrl.Value = productionUrl.Value.Replace(url, submitConnectionForReplace);
                                Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtmsg2"), targetWebUrl, url, submitConnectionForReplace);
                            }
                        }
                    }

                    using (XmlWriter xmwWriter = XmlWriter.Create(manifestXml, xmlWriterSettings))
                    {
                        templateXml.Save(xmwWriter);

                        Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtmsg3"), targetWebUrl);
                    }
                }

                // generate the new CAB
                using (CabHandler.CabFileGenerator cabFilegen = new CabHandler.CabFileGenerator())
                {
                    // The new CAB is written inside the work folder under the temp file's name,
                    // then copied over xsnOutput.
                    if (cabFilegen.Generate(
                        templateXmlDirectoryFullPath,
                        templateXmlDirectoryFullPath,
                        templateXmlDirectory))
                    {
                        Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtmsg4"), targetWebUrl);

                        // A failed copy or cleanup is only logged. The method still returns true,
                        // and the work folder may be left on disk.
                        try
                        {
                            // copy updated to overwrite the old one
                            File.Copy(
                                System.IO.Path.Combine(
                                    templateXmlDirectoryFullPath,
                                    templateXmlDirectory), xsnOutput, true);

                            // delete temporary files
                            Directory.Delete(templateXmlDirectoryFullPath, true);
                        }

                        catch (Exception dex)
                        {
                            Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("cnvrterr"), Utils.GetConfigValue("cnvrtcopyerr"), dex);
                        }
                    }
                }
            }
        }
        catch (Exception cex)
        {
            LogHelper.LogLevelMessage(LogLevel.Normal, Utils.GetConfigValue("cnvrtfailed"), targetWebUrl, cex);

            // Any other failure is logged and rethrown. The temp file at xsnOutput is left in
            // place.
            throw;
        }

        return true;
    }

    /// <summary>
    /// Works on an already loaded manifest document. Returns false without changes when the
    /// remote-submit-connection instruction is missing or empty, or when the list has no content
    /// type with the given name; otherwise it edits templateXml in place and returns true.
    /// </summary>
    internal static bool UpdateTemplateReferences(SPList list, XmlDocument templateXml, string defaultWorkItemCTName, string documentTemplateUrl)
    {
        const string refAttribName = "ref";
        const string documentTemplateUrlFrmtTmpl = "${DocumentTemplateUrl}";

        XmlProcessingInstruction infoPathRemoteSubConnection = (XmlProcessingInstruction)templateXml.SelectSingleNode("/processing-instruction('mso-infoPath-remote-submit-connection')");

        if (infoPathRemoteSubConnection == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(infoPathRemoteSubConnection.Value))
        {
            return false;
        }

        string remoteSubConnectionValue = infoPathRemoteSubConnection.Value;

        SPContentType defaultWorkItemCT = list.ContentTypes[defaultWorkItemCTName];
        if (defaultWorkItemCT == null)
        {
            return false;
        }

        // If the pattern does not match, the named group reports no success and the instruction
        // keeps its value.
        Match match = Regex.Match(remoteSubConnectionValue, Utils.GetConfigValue("remotesubconnregex"));
        if (match.Groups[Utils.GetConfigValue("remotesubconngroup")].Success)
        {
            // Every occurrence of the matched text is replaced with the content type's
            // DocumentTemplate value.
            infoPathRemoteSubConnection.Value = infoPathRemoteSubConnection.Value.Replace(
                match.Groups[Utils.GetConfigValue("remotesubconngroup")].Value,
                defaultWorkItemCT.DocumentTemplate);
        }

        // The owner document is templateXml itself, so property nodes are searched across the
        // whole manifest.
        foreach (XmlNode property in infoPathRemoteSubConnection.OwnerDocument.SelectNodes(Utils.GetConfigValue("xsnpropertynodes")))
        {
            // Only properties that carry both a ref and a value attribute are rewritten.
            if (property.Attributes[refAttribName] != null)
            {
                if (property.Attributes["value"] != null)
                {
                    XmlAttribute refAttrib = property.Attributes[refAttribName];
                    XmlAttribute valueAttrib = property.Attributes["value"];
                    string propertyValue = refAttrib.Value;
                    // Keeps everything before the last '/': "Forms/Work/template.xsn" becomes
                    // "Forms/Work". A URL without '/' makes LastIndexOf return -1, and Substring
                    // then throws.
                    string documentTemplateFolder = documentTemplateUrl.Substring(0, documentTemplateUrl.LastIndexOf('/'));
                    propertyValue = propertyValue.Replace(documentTemplateUrlFrmtTmpl, documentTemplateFolder);
                    valueAttrib.Value = propertyValue;
                    // Removing ref after copying its resolved text into value means a later run
                    // skips this property.
                    property.Attributes.Remove(refAttrib);
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Stores or replaces the entry for converterType with the content type's name and persists the
    /// property bag. Any earlier mapping for that converter is overwritten.
    /// </summary>
    internal static void SaveContentTypeMapping(SPWeb web, SPContentType targetCT, string converterType)
    {
        // On first use, an empty serialized dictionary is stored and saved so the deserialization
        // below always finds the key.
        if (((System.Collections.Specialized.StringDictionary)web.Properties).ContainsKey(Utils.GetConfigValue("convdefaultcts")) == false)
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();

            ((StringDictionary)web.Properties).Add(Utils.GetConfigValue("convdefaultcts"), WCFUtils.Serialize(properties));
            web.Properties.Update();
        }

        Dictionary<string, string> defaultContentTypes
            = WCFUtils.Deserialize<Dictionary<string, string>>(((StringDictionary)web.Properties)[Utils.GetConfigValue("convdefaultcts")]);
        // Removing before adding avoids the ArgumentException that Dictionary.Add throws on a
        // duplicate key.
        if (defaultContentTypes.ContainsKey(converterType))
        {
            defaultContentTypes.Remove(converterType);
        }

        defaultContentTypes.Add(converterType, targetCT.Name);
        ((StringDictionary)web.Properties)[Utils.GetConfigValue("convdefaultcts")] = WCFUtils.Serialize(defaultContentTypes);

        web.Properties.Update();
    }

    /// <summary>
    /// Returns null unless each check passes. A mapping must exist for converterType. The named
    /// content type must be available to the web and also belong to the web's own ContentTypes. Its
    /// defaultCT document must name the same converter, ignoring case.
    /// </summary>
    internal static SPContentType GetMappedContentType(SPWeb web, string sourceCTName, string converterType)
    {
        SPContentType defaultCT = null;
        if (((StringDictionary)web.Properties).ContainsKey(Utils.GetConfigValue("convdefaultcts")))
        {
            Dictionary<string, string> properties = Talnelio.Common.WCFUtils.Deserialize<Dictionary<string, string>>(((StringDictionary)web.Properties)[Utils.GetConfigValue("convdefaultcts")]);

            string targetCT;
            if (properties.TryGetValue(converterType, out targetCT))
            {
                // AvailableContentTypes also covers types inherited from parent webs. The second
                // lookup then limits the result to types in this web's own collection.
                if (web.AvailableContentTypes[targetCT] != null)
                {
                    SPContentType targetContentType = web.ContentTypes[targetCT];
                    if (targetContentType != null)
                    {
                        string targetCTConverter;
                        // The converter recorded on the content type itself must agree with the
                        // mapping. A stale or hand-edited property bag entry therefore yields
                        // null.
                        if (TryGetXmlDocumentEntry(targetContentType, Utils.GetConfigValue("convforctname"), out targetCTConverter) && 0 == string.Compare(targetCTConverter, converterType, true))
                        {
                            Log.WriteLine(LogLevel.Normal, Utils.GetConfigValue("convdefaulct1"), sourceCTName, converterType, targetContentType.DocumentTemplateUrl, targetContentType.Name, web.Url);
                            defaultCT = targetContentType;
                        }
                    }
                }
            }
        }

        return defaultCT;
    }

    /// <summary>
    /// Reads the "defaultCT" XML document of the content type as a flat name-to-text table and
    /// returns the entry for key. Returns false with an empty output when there is no document, no
    /// such document, or no such entry.
    /// </summary>
    internal static bool TryGetXmlDocumentEntry(SPContentType contentType, string key, out string defaultCTName)
    {
        const string xmlDocumentDefaultCTNode = "defaultCT";
        defaultCTName = string.Empty;

        if (contentType.XmlDocuments == null)
        {
            return false;
        }

        int xmlDocumentCount = contentType.XmlDocuments.Count;
        if (xmlDocumentCount == 0)
        {
            return false;
        }

        // This lookup uses "defaultCT", which WriteDictionaryToXmlDocument sets as the namespace
        // URI of its root element.
        string xmlDocumentDefaultCT = contentType.XmlDocuments[xmlDocumentDefaultCTNode];

        if (string.IsNullOrEmpty(xmlDocumentDefaultCT))
        {
            return false;
        }

        XmlDocument xml = new XmlDocument();
        // With no resolver, no external resources referenced by the stored XML are fetched.
        xml.XmlResolver = null;
        xml.LoadXml(xmlDocumentDefaultCT);
        Dictionary<string, string> properties = new Dictionary<string, string>();
        // Each child element becomes one entry keyed by its name. Two children with the same name
        // make Add throw.
        foreach (XmlNode prop in xml.DocumentElement.ChildNodes)
        {
            properties.Add(prop.Name, prop.InnerText);
        }

        if (properties.TryGetValue(key, out defaultCTName))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stores the given values in the content type's XML document
    /// </summary>
    internal static void WriteDictionaryToXmlDocument(SPContentType contentType, Dictionary<string, string> properties)
    {
        // Replaces the content type's "defaultCT" document with one child element per dictionary
        // entry. The changes are not saved here; the caller must update the content type.
        const string xmlDocumentDefaultCTNodeName = "defaultCT";
        const string xmlDocumentDefaultCTTableName = "XmlTable";

        // Deleting first keeps a single defaultCT document, since Add appends another one.
        contentType.XmlDocuments.Delete(xmlDocumentDefaultCTNodeName);

        XmlDocument doc = new XmlDocument();
        // The root is named XmlTable and has the namespace URI "defaultCT", the name that Delete
        // and TryGetXmlDocumentEntry look it up by.
        XmlElement docTable = doc.CreateElement(xmlDocumentDefaultCTTableName, xmlDocumentDefaultCTNodeName);
        doc.AppendChild(docTable);
        XmlElement docRow;

        foreach (KeyValuePair<string, string> pair in properties)
        {
            // Each key becomes an element name, so keys must be valid XML names or CreateElement
            // throws.
            docRow = doc.CreateElement(pair.Key);
            docRow.InnerText = pair.Value;
            docTable.AppendChild(docRow);
        }
        contentType.XmlDocuments.Add(doc);
    }
}
