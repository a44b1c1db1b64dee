/*
 * Prepares form templates for a SharePoint site. It browser-enables a template file through the
 * farm's forms service. It rewrites the manifest and template XML inside a template cab, and
 * repoints document links at a library content type's document template. It also keeps a map from
 * folder name to content type name, stored as a serialized dictionary in a web property:
 * SaveTemplateMapping writes it and FindMappedContentType reads it. FindMappedContentType then
 * confirms the match against a key/value XML document on the content type, written by
 * SaveMappingToXml and read by TryGetXmlDocumentValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using Talnelio.Common.CabHandler;
using Talnelio.Common.Resources;

internal class FormTemplateHelper
{
    /// <summary>
    /// Returns true when the file was already browser-enabled or enabling it succeeded. A
    /// conversion failure is turned into an exception, so it follows the same path as any other
    /// error: it is caught, its message is returned in error, it is logged, and the result stays
    /// false.
    /// </summary>
    internal static bool TryEnableFormBrowsing(SPFile backupFile, out string error)
    {
        error = String.Empty;
        var result = false;

        try
        {
            // result is only set at the end of the delegate, so it becomes true only if nothing
            // inside threw.
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                var farm = SPFarm.Local;
                var formsService = farm.Services.GetValue<FormsService>(String.Empty);

                var browserCompatible = formsService.IsUserFormTemplateBrowserEnabled(backupFile);
                if (!browserCompatible)
                {
                    var configurationResult = formsService.BrowserEnableUserFormTemplate(backupFile);
                    if (configurationResult.ContainsFailure)
                    {
                        var sb = new StringBuilder();
                        // Every converter message is appended, not just the failing ones, using
                        // the folder error format with its short and detailed text.
                        foreach (ConverterMessage message in configurationResult)
                        {
                            sb = sb.AppendFormat(LanguageStrings.FormatFolderErrMessage, message.ShortMessage, message.DetailedMessage);
                        }

                        throw new Exception(sb.ToString());
                    }
                }

                result = true;
            });
        }
        catch (Exception ex)
        {
            error = ex.Message;

            Log.WriteLine(LogLevel.Info, LanguageStrings.MethodSPFolder_ResetFolderContentType, backupFile.Name, backupFile.Url, ex);
        }


        return result;
    }

    /// <summary>
    /// Works entirely in the temp folder. It writes the bytes to a temp file and extracts that file
    /// as a cab into a sibling folder. It edits the manifest, and the template XML if needed, then
    /// rebuilds the cab and copies it back over outputPath. outputPath is assigned before anything
    /// can fail. Any exception is logged and rethrown, so the method never returns false.
    /// </summary>
    internal static bool RepackageTemplateCab(byte[] templateContent, string templateId, string folderName, string templateName, string publishUrl, out string outputPath)
    {
        // GetTempFileName creates a unique empty file; the same path serves as the extracted input
        // and the final output.
        outputPath = Path.GetTempFileName();

        try
        {
            Utils.WriteAllBytes(outputPath, templateContent);

            Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_Started, folderName, templateName, publishUrl, templateId);

            var cabFileName = Path.GetFileName(outputPath);
            // Example: outputPath C:\Temp\tmp1A2B.tmp gives cabFileName tmp1A2B.tmp and working
            // folder C:\Temp\tmp1A2B. GetTempPath ends with a separator, so plain concatenation
            // yields a valid path.
            var potentialFolderPath = Path.GetTempPath() + Path.GetFileNameWithoutExtension(outputPath);
            // A leftover folder with the same name is removed so extraction starts from an empty
            // folder.
            if (Directory.Exists(potentialFolderPath))
            {
                Directory.Delete(potentialFolderPath, true);
            }
            Directory.CreateDirectory(potentialFolderPath);

            using (var cabFileExtractor = new CabFileExtractor())
            {
                cabFileExtractor.ExtractFiles(outputPath, potentialFolderPath);
            }

            Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_DecompressionOfCABreussi, folderName);

            var mainXmlFormPath = Path.Combine(potentialFolderPath, LanguageStrings.ManifestXMLFileName);
            var mainXmlDocument = new XmlDocument();
            mainXmlDocument.Load(mainXmlFormPath);
            var manifestXmlElement = mainXmlDocument.DocumentElement;

            // The prefixes registered here are needed by the prefixed XPath queries on the
            // manifest below.
            var xmlNamespaceManager = new XmlNamespaceManager(mainXmlDocument.NameTable);
            xmlNamespaceManager.AddNamespace(LanguageStrings.ManifestNamespaceName, LanguageStrings.ManifestNamespaceValue);
            xmlNamespaceManager.AddNamespace(LanguageStrings.AltNamespaceName, LanguageStrings.AltNamespaceValue);

            // ##region XmlFormFolder

            if (manifestXmlElement.Attributes[LanguageStrings.ManifestSolutionVersionAttributeName] != null)
                manifestXmlElement.RemoveAttribute(LanguageStrings.ManifestSolutionVersionAttributeName);

            if (manifestXmlElement.Attributes[LanguageStrings.ManifestProductVersionAttributeName] != null)
                manifestXmlElement.RemoveAttribute(LanguageStrings.ManifestProductVersionAttributeName);

            if (manifestXmlElement.Attributes[LanguageStrings.ManifestExtraAttributeName] != null)
                manifestXmlElement.RemoveAttribute(LanguageStrings.ManifestExtraAttributeName);

            // Holds the new attribute value. It stays empty unless the name was changed, and that
            // emptiness later decides whether the template XML is rewritten too.
            string log = String.Empty;
            if (manifestXmlElement.Attributes[LanguageStrings.XMLAttributeName] != null)
            {                                                      

                var fileNamesListAfterSplit = manifestXmlElement.Attributes[LanguageStrings.XMLAttributeName].Value
                    .Split(new[] {LanguageStrings.Pipe}, StringSplitOptions.RemoveEmptyEntries);

                // Only a single pipe-separated entry is handled; with none or several, the
                // attribute is left as it is.
                if (fileNamesListAfterSplit.Length == 1)
                {
                    // Example: if the first part is Old.xsn and templateName is New.xsn, the first
                    // part becomes New.xsn. A case-only difference such as OLD.XSN versus old.xsn
                    // counts as equal and changes nothing.
                    var xsnFileUrlParams = fileNamesListAfterSplit[0].Split(StringSplits.Colon);
                    var fileName = xsnFileUrlParams[0];
                    if (String.Compare(fileName, templateName, true) != 0)
                    {
                        xsnFileUrlParams[0] = templateName;
                        // The new value is a leading pipe, the rejoined parts, the
                        // ApplicationFormTemplateXml suffix and the current UTC time in
                        // VersionFormat, so it differs on each run.
                        log = LanguageStrings.Pipe + String.Join(LanguageStrings.Colon, xsnFileUrlParams) +
                                      LanguageStrings.ApplicationFormTemplateXml +
                                      DateTime.UtcNow.ToString(LanguageStrings.VersionFormat);

                        manifestXmlElement.Attributes[LanguageStrings.XMLAttributeName].Value = log;
                        Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_xsnLocationattribute, folderName, fileName, log);
                    }
                }
            }
            
            // ##endregion

            // ##region MsliteManifest
            
            var xpath = LanguageStrings.MsliteManifestXpath;
            // On this element, each attribute that exists is overwritten with templateId,
            // folderName, templateName, publishUrl or the fixed mode value; missing attributes are
            // not added.
            var msliteManifestElement = manifestXmlElement.SelectSingleNode(xpath, xmlNamespaceManager);

            if (msliteManifestElement != null)
            {

                if (msliteManifestElement.Attributes[LanguageStrings.ManifestIdAttributeName] != null)
                    msliteManifestElement.Attributes[LanguageStrings.ManifestIdAttributeName].Value = templateId;

                if (msliteManifestElement.Attributes[LanguageStrings.ManifestCategoryAttributeName] != null)
                    msliteManifestElement.Attributes[LanguageStrings.ManifestCategoryAttributeName].Value = folderName;

                if (msliteManifestElement.Attributes[LanguageStrings.XMLAttributeName] != null)
                    msliteManifestElement.Attributes[LanguageStrings.XMLAttributeName].Value = templateName;

                if (msliteManifestElement.Attributes[LanguageStrings.ManifestPublishUrlAttributeName] != null)
                    msliteManifestElement.Attributes[LanguageStrings.ManifestPublishUrlAttributeName].Value = publishUrl;

                if (msliteManifestElement.Attributes[LanguageStrings.ManifestModeAttributeName] != null)
                    msliteManifestElement.Attributes[LanguageStrings.ManifestModeAttributeName].Value = LanguageStrings.ManifestModeValue;
            }

            // ##endregion

            xpath = LanguageStrings.FormNameNodeXpath;
            var formNameElement = manifestXmlElement.SelectSingleNode(xpath, xmlNamespaceManager);

            if (formNameElement != null)
            {
                if (formNameElement.Attributes[LanguageStrings.FormNameAttributeName] != null)
                {
                    formNameElement.Attributes[LanguageStrings.FormNameAttributeName].Value = templateName;
                    Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_FormNameAttribute, folderName, templateName);
                }
            }

            var writerSettings = new XmlWriterSettings { Indent = true, NewLineChars = Environment.NewLine };
            // The manifest is saved over the extracted copy before repacking. Disposing the writer
            // closes the file so the cab generator can read it.
            using (var writer = XmlTextWriter.Create(mainXmlFormPath, writerSettings))
            {
                mainXmlDocument.Save(writer);
                Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_manifestXMLfileIsFinishedNameIs, folderName);
            }

            // The template XML is touched only when the manifest attribute was renamed, keeping
            // the href in both files in agreement.
            if (!String.IsNullOrEmpty(log))
            {
                var templateXmlFormPath = Path.Combine(potentialFolderPath, LanguageStrings.TemplateXML); // xDocument.xml file path
                var xDocmentDocument = new XmlDocument();
                xDocmentDocument.Load(templateXmlFormPath);
                var xPath = LanguageStrings.XMLDocumentTemplateXpath;
                // The cast expects the XPath to select a processing instruction; any other node
                // type throws InvalidCastException, which the outer handler logs and rethrows.
                var xmlFormTemplateName = (XmlProcessingInstruction)xDocmentDocument.SelectSingleNode(xPath);

                if (xmlFormTemplateName != null)
                {
                    if (!String.IsNullOrEmpty(xmlFormTemplateName.Value))
                    {
                        var match = Regex.Match(xmlFormTemplateName.Value, LanguageStrings.XMLDocumentTemplateMatch);
                        var value = match.Groups[LanguageStrings.XMLAttributeName];
                        // A Groups lookup by name never returns null; a failed match yields an
                        // empty string, which is skipped here.
                        if (!String.IsNullOrEmpty(value.Value))
                        {
                            var oldHref = match.Groups[LanguageStrings.XMLAttributeName].Value;
                            // Replace swaps every occurrence of the old href inside the
                            // instruction text for the new manifest value.
                            xmlFormTemplateName.Value = xmlFormTemplateName.Value.Replace(
                                oldHref, log);

                            Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_DocumentHrefInTemplateXmlRepaired, folderName, oldHref, log);
                        }
                    }
                }

                // The file is saved even when no href matched, which only reformats it with the
                // writer settings.
                using (var writer = XmlTextWriter.Create(templateXmlFormPath, writerSettings))
                {
                    xDocmentDocument.Save(writer);
                    Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_templatexmlIsFinishedNameIs, folderName);
                }
            }

            // Create file again
            using (var handler = new CabFileGenerator())
            {
                // Generate writes the new cab inside the working folder under the temp file's
                // name. If it returns false, outputPath still holds the original bytes and the
                // method still returns true.
                if (handler.Generate(potentialFolderPath, potentialFolderPath, cabFileName))
                {
                    Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_CABfileAfterProcessingSaved, folderName);

                    try
                    {
                        // A failure here is only logged, so outputPath may keep the original bytes
                        // and the working folder may remain.
                        System.IO.File.Copy(Path.Combine(potentialFolderPath, cabFileName), outputPath, true);
                        Directory.Delete(potentialFolderPath, true);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLine(LogLevel.Info, LanguageStrings.MainFunctionLog, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps_ErrorDuringProcessingFinalCABFile, ex);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogHelper.LogAtLevel(LogLevel.Info, LanguageStrings.MethodSPFolder_RenameXmlFormFolderProps, folderName, ex);

            throw;
        }

        return true;
    }

    /// <summary>
    /// Returns false without changes when the template processing instruction is missing or empty,
    /// or the library lacks the named content type. Otherwise it replaces the URL group matched in
    /// the instruction with that content type's DocumentTemplate. Then, for each selected node that
    /// has both attributes, it copies the XMLAttributeName value into the Value attribute, with the
    /// OfflineSolutionSignData token replaced, and removes the XMLAttributeName attribute.
    /// </summary>
    internal static bool RewriteDocumentLinks(SPList newDocLib, XmlDocument doc, string contentTypeName, string formTemplateName)
    {
        var rootNode = (XmlProcessingInstruction)doc.SelectSingleNode(LanguageStrings.XMLDocumentTemplateXpath);

        if (rootNode == null || String.IsNullOrEmpty(rootNode.Value))
            return false;

        var fileName = rootNode.Value;
        var contentTypeFromNewLibTypes = newDocLib.ContentTypes[contentTypeName];

        if (contentTypeFromNewLibTypes == null)
            return false;

        var match = Regex.Match(fileName, LanguageStrings.MatchingUrlRegex);
        // If the pattern does not match, the group value is empty and the replacement is skipped.
        if (!String.IsNullOrEmpty(match.Groups[LanguageStrings.MatchingUrlRegexGroupName].Value))
        {
            rootNode.Value = rootNode.Value.Replace(match.Groups[LanguageStrings.MatchingUrlRegexGroupName].Value, contentTypeFromNewLibTypes.DocumentTemplate);
        }

        var rootElements = rootNode.OwnerDocument.SelectNodes(LanguageStrings.OwnerDocumentSelectNodesXMLDocuments);
        foreach (var xmlNode in rootElements)
        {
            var node = (XmlNode)xmlNode;

            if (node.Attributes[LanguageStrings.XMLAttributeName] == null)
                continue;

            if (node.Attributes[LanguageStrings.Value] == null)
                continue;

            var attribute = node.Attributes[LanguageStrings.XMLAttributeName];

            var xmlAttribute = node.Attributes[LanguageStrings.Value];
            var valueInsideAttribute = attribute.Value;
            // Example: "Forms/Sub/template.xsn" gives "Forms/Sub". With no slash, LastIndexOf
            // returns -1 and Substring throws ArgumentOutOfRangeException.
            var signatureDataList = formTemplateName.Substring(0, formTemplateName.LastIndexOf('/'));

            valueInsideAttribute = valueInsideAttribute.Replace(LanguageStrings.OfflineSolutionSignData, signatureDataList);
            xmlAttribute.Value = valueInsideAttribute;

            node.Attributes.Remove(attribute);
        }

        return true;
    }

    /// <summary>
    /// The FolderType web property holds a serialized dictionary from folder name to content type
    /// name. If it is missing, an empty one is stored and persisted first, so the read below always
    /// finds it.
    /// </summary>
    internal static void SaveTemplateMapping(SPWeb targetWeb, SPContentType contentTypeFromNewSite, string folderName)
    {
        var hasProperties = targetWeb.Properties.ContainsKey(LanguageStrings.FolderType);
        if (hasProperties == false)
        {
            var folderTypes = new Dictionary<string, string>();
            targetWeb.Properties[LanguageStrings.FolderType] = WCFUtils.Serialize(folderTypes);
            targetWeb.Properties.Update();
        }

        var folder_types = WCFUtils.Deserialize<Dictionary<string, string>>(targetWeb.Properties[LanguageStrings.FolderType]);
        // Removing before Add makes this an overwrite; Add alone throws on a duplicate key.
        if (folder_types.ContainsKey(folderName))
            folder_types.Remove(folderName);

        folder_types.Add(folderName, contentTypeFromNewSite.Name);
        targetWeb.Properties[LanguageStrings.FolderType] = WCFUtils.Serialize(folder_types);
        targetWeb.Properties.Update();
    }

    /// <summary>
    /// Returns null at the first failed check. The checks are: no map, no entry for the folder, the
    /// content type not available on the web, not among the web's own content types, or its stored
    /// Template value missing or not equal to folderName ignoring case. packageName is used only
    /// for logging.
    /// </summary>
    internal static SPContentType FindMappedContentType(SPWeb target, string packageName, string folderName)
    {
        var hasProperties = target.Properties.ContainsKey(LanguageStrings.FolderType);
        if (!hasProperties)
            return null;
        string str;
        if (!WCFUtils.Deserialize<Dictionary<string, string>>(target.Properties[LanguageStrings.FolderType]).TryGetValue(folderName, out str))
            return null;
        if (target.AvailableContentTypes[str] == null)
            return null;
        var contentTypeFromRepo = target.ContentTypes[str];
        if (contentTypeFromRepo == null)
            return null;
        string fileName;
        if (!TryGetXmlDocumentValue(contentTypeFromRepo, LanguageStrings.Template, out fileName) || (string.Compare(fileName, folderName, true) != 0) )
            return null;

        Log.WriteLine(LogLevel.Info, LanguageStrings.MethodSPWeb_GetSiteContentTypeByFolder, packageName, folderName, contentTypeFromRepo.DocumentTemplateUrl, contentTypeFromRepo.Name, target.Url);
        return contentTypeFromRepo;
    }

    /// <summary>
    /// The loop body runs at most once, because every path breaks or returns, so it acts as an if
    /// with early exits. value is empty when there is no document, and null when the document
    /// exists but lacks keyName, because TryGetValue resets it.
    /// </summary>
    internal static bool TryGetXmlDocumentValue(SPContentType sourceFolderContentType, string keyName,
        out string value)
    {
        value = String.Empty;

        while (!(sourceFolderContentType.XmlDocuments == null ||
                 sourceFolderContentType.XmlDocuments.Count == 0))
        {
            var foundXmlDocument = sourceFolderContentType.XmlDocuments[LanguageStrings.NewFormSchemaUri];
            if (String.IsNullOrEmpty(foundXmlDocument))
                break;

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(foundXmlDocument);

            var keyStore = new Dictionary<string, string>();
            // Each child element of the root becomes a key by its name; a repeated child name
            // makes Add throw ArgumentException.
            foreach (XmlNode node in xmlDoc.DocumentElement.ChildNodes)
            {
                keyStore.Add(node.Name, node.InnerText);
            }

            if (keyStore.TryGetValue(keyName, out value))
            {
                return true;
            }

            break;
        }

        return false;
    }

    /// <summary>
    /// Replaces any document under NewFormSchemaUri with a root element in that namespace and one
    /// child per entry, in the shape TryGetXmlDocumentValue reads. Keys must be valid XML names or
    /// CreateElement throws. Update is not called on the content type here.
    /// </summary>
    internal static void SaveMappingToXml(SPContentType sourceFolderContentType, Dictionary<string, string> keyStore)
    {
        sourceFolderContentType.XmlDocuments.Delete(LanguageStrings.NewFormSchemaUri);

        XmlDocument doc = new XmlDocument();
        var documentElement = doc.CreateElement(LanguageStrings.SchemaNodeName, LanguageStrings.NewFormSchemaUri);
        doc.AppendChild(documentElement);

        foreach (KeyValuePair<string, string> keyValuePair in keyStore)
        {
            XmlElement node = doc.CreateElement(keyValuePair.Key);
            node.InnerText = keyValuePair.Value;
            documentElement.AppendChild(node);
        }

        sourceFolderContentType.XmlDocuments.Add(doc);
    }
}
