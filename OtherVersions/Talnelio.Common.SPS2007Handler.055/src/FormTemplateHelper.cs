/*
 * Rewrites and publishes InfoPath form templates (XSN cabinet files) and keeps per-web records of
 * which content type a migrated template was mapped to. RepackageCab writes the template bytes to
 * a temp file and unpacks that cabinet into a folder next to it. It then patches manifest.xsf and,
 * when the solution version changes, the template's mso-contentType instruction, and repacks the
 * folder over the temp file whose path it returns. UpdateListSchema points a form document at a
 * list content type's template. SaveContentTypeMapping and FindMappedContentType share a
 * serialized dictionary in SPWeb properties keyed by XSN folder, and FindMappedContentType also
 * checks a key that StoreKeyValues writes and TryGetXmlValue reads back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.Office.InfoPath.Server;

internal class FormTemplateHelper
{
    /// <summary>
    /// Returns true when the file is already browser-enabled or the FormsService converts it
    /// without failure. Any exception, including the one built from converter messages, is logged
    /// and turns into false, with errMessage set to its message.
    /// </summary>
    internal static bool TryEnableFormBrowser(SPFile file, out string errMessage)
    {
        // The lambda captures this flag and sets it only as its last step, so it stays false if
        // anything before that throws.
        bool isBrowserEnabled = false;

        Action action = () =>
        {
            const string webApplicationGuid = "";
#pragma warning disable 618
            var service = SPFarm.Local.Services.GetValue<FormsService>(webApplicationGuid);
#pragma warning restore 618
            // Conversion is skipped for a template that is already enabled; either way the action
            // ends by setting isBrowserEnabled.
            if (!service.IsUserFormTemplateBrowserEnabled(file))
            {
                var results = service.BrowserEnableUserFormTemplate(file);

                // A failed conversion becomes an exception so the catch below reports it through
                // errMessage.
                if (results.ContainsFailure)
                {
                    var str = new StringBuilder();
                    foreach (ConverterMessage res in results)
                    {
                        str = str.AppendFormat("Title={0}; Message={1}", res.ShortMessage, res.DetailedMessage);
                    }
                    throw new Exception(str.ToString());
                }
            }

            isBrowserEnabled = true;
        };
        // Set before the elevated call so it is empty whenever the method returns true.
        errMessage = string.Empty;

        try
        {
            // The action runs under SPSecurity elevated privileges, so the farm service calls use
            // the application pool identity rather than the caller's.
            SPSecurity.RunWithElevatedPrivileges(action.Invoke);
        }
        catch (Exception e)
        {
            errMessage = e.Message;
            Log.WriteLine(LogLevel.Debug, "Can't run PublishFormTemplateBrowserEnabled() for file {0} ({1}). Error:{2}", file.Name, file.Url, e);
            return false; ;
        }

        return isBrowserEnabled;
    }


    /// <summary>
    /// Returns true or rethrows after logging. originFileName goes into publishUrl, newFileName
    /// into name, newContentTypeId into aliasVersion, and virtualServerGuid into the solution
    /// version's first segment and the document-class attributes.
    /// </summary>
    internal static bool RepackageCab(byte[] buffer, string originFileName, string newFileName, string virtualServerGuid, string newContentTypeId, out string newXsnToMigrate)
    {
        // The temp path is assigned before the try, so the caller receives it even when an
        // exception escapes. The buffer overwrites this file, and the repacked cabinet is later
        // copied over it.
        newXsnToMigrate = Path.GetTempFileName();

        try
        {
            // Save content to file
            Utils.WriteAllBytes(newXsnToMigrate, buffer);

            Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - Requested xsnFile: {3} newName: {0}, virtualServer: {1}, contentTypeId: {2}",
                             newFileName, virtualServerGuid, newContentTypeId, originFileName);

            var originalXsnFileName = Path.GetFileName(newXsnToMigrate);
            // The unpack folder is the temp directory plus the temp file's name without extension;
            // a temp file tmp1A.tmp unpacks into a folder tmp1A under the temp path.
            var xsnFileShortFolder = Path.GetTempPath() + Path.GetFileNameWithoutExtension(newXsnToMigrate);

            // Check if folder exists. If yes - delete it.
            if (Directory.Exists(xsnFileShortFolder))
                Directory.Delete(xsnFileShortFolder, true);

            // Starting from an empty folder keeps files left by an earlier run out of the new
            // cabinet.
            Directory.CreateDirectory(xsnFileShortFolder);

            // Unpack XSN-file to temporary folder
            using (var fe = new Talnelio.Common.CabHandler.CabFileExtractor())
            {
                fe.ExtractFiles(newXsnToMigrate, xsnFileShortFolder);
            }

            Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - XSN-file {0} is unpacked.", newFileName);

            var xmlPathFileName = Path.Combine(xsnFileShortFolder, "manifest.xsf");

            var doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the manifest are not
            // fetched while loading.
            doc.XmlResolver = null;
            doc.Load(xmlPathFileName);

            var rootNode = doc.DocumentElement;
            if (rootNode.Attributes[Config.ClassId] != null)
            {
                rootNode.RemoveAttribute(Config.ClassId); // Remove ClassId that can be incorrect
            }
            if (rootNode.Attributes[Config.SolutionVersion] != null)
            {
                rootNode.RemoveAttribute(Config.SolutionVersion); // Remove SolutionVersion that can be incorrect and too old
            }
            if (rootNode.Attributes[Config.SolutionFormat] != null)
            {
                rootNode.RemoveAttribute(Config.SolutionFormat); // Remove SolutionFormat that can be incorrect
            }

            // Stays empty unless the solution version is rewritten below. Empty means the document
            // class's solutionVersion is reset to v1.0 and the template file is not touched.
            var fileVerion = string.Empty;

            // Replace fileVersion
            if (rootNode.Attributes["solutionVersion"] != null)
            {
                // Only a value that yields exactly one piece after splitting on "#>" (empty pieces
                // dropped) is handled; other shapes leave the version alone.
                var fileVersionArray = rootNode.Attributes["solutionVersion"].Value.Split(new string[] { "#>" }, StringSplitOptions.RemoveEmptyEntries);
                if (fileVersionArray.Length == 1)
                {

                    var fileVersionArrayValueArray = fileVersionArray[0].Split(StringSplits.Colon);

                    var originalVirtualServerGuid = fileVersionArrayValueArray[0];
                    // Case-insensitive comparison: when the first colon-separated segment already
                    // equals virtualServerGuid, nothing changes and fileVerion stays empty.
                    if (String.Compare(originalVirtualServerGuid, virtualServerGuid, true) != 0)
                    {
                        fileVersionArrayValueArray[0] = virtualServerGuid;
                        // For segments [old, a, b] the result is "#>new:a:b#1#" followed by the
                        // current UTC time formatted as M/d/yyyy h:mm:ss tt.
                        fileVerion = "#>" + String.Join(":", fileVersionArrayValueArray) + "#1#" + DateTime.UtcNow.ToString("M/d/yyyy h:mm:ss tt");
                        rootNode.Attributes["solutionVersion"].Value = fileVerion;

                        Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - SolutionVersion of form-file {0} is changed. Old virtual server: {1}, SolutionVersion={2}",
                                        newFileName, originalVirtualServerGuid, fileVerion);
                    }
                }
            }

            var xpathFormId = "//xsf:xDocumentClass";
            // doc.NS() supplies the namespace manager for the xsf prefix; a manifest without this
            // element skips all of these updates.
            var documentClassNode = rootNode.SelectSingleNode(xpathFormId, doc.NS());
            if (documentClassNode != null)
            {
                if (documentClassNode.Attributes[Config.Language] != null)
                {
                    documentClassNode.Attributes[Config.Language].Value = virtualServerGuid;
                }
                if (documentClassNode.Attributes["aliasVersion"] != null)
                {
                    documentClassNode.Attributes["aliasVersion"].Value = newContentTypeId;
                }
                if (documentClassNode.Attributes["name"] != null)
                {
                    documentClassNode.Attributes["name"].Value = newFileName;
                }
                if (documentClassNode.Attributes["publishUrl"] != null)
                {
                    documentClassNode.Attributes["publishUrl"].Value = originFileName;
                }
                // The document class's own solutionVersion is reset only when no new root version
                // was built above.
                if (string.IsNullOrEmpty(fileVerion) && documentClassNode.Attributes["solutionVersion"] != null)
                {
                    documentClassNode.Attributes["solutionVersion"].Value = "v1.0";
                }
                
            }


            xpathFormId = "//xdFormsSolution:xDocumentClass";
            // The name of the xdFormsSolution document class is set to virtualServerGuid, unlike
            // the xsf class, whose name gets newFileName.
            var xdDocumentClassNode = rootNode.SelectSingleNode(xpathFormId, doc.NS());
            if (xdDocumentClassNode != null)
            {
                if (xdDocumentClassNode.Attributes["name"] != null)
                {
                    xdDocumentClassNode.Attributes["name"].Value = virtualServerGuid;
                    Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - Document className of form-file {0} is changed. Document className:{1}",
                                    newFileName, virtualServerGuid);
                }
            }                

            var settings = new XmlWriterSettings
            {
                Indent = true,
                NewLineChars = Environment.NewLine
            };

            // Overwrites manifest.xsf in the unpack folder with indented output using the platform
            // newline.
            using (var writer = XmlWriter.Create(xmlPathFileName, settings))
            {
                doc.Save(writer);

                Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - Document {0} is saved. Document is saved.", newFileName);
            }

            // Reloads the same XmlDocument with the template file (its name comes from a resource
            // string) only when the version changed, so its mso-contentType instruction carries
            // the same version as the manifest.
            if (!string.IsNullOrEmpty(fileVerion))
            {
                var templatePathFileName = Path.Combine(xsnFileShortFolder, StringResolver.GetString(5079));
                doc.Load(templatePathFileName);

                var instructionNode = (XmlProcessingInstruction)doc.SelectSingleNode("/processing-instruction('mso-contentType')");
                if (instructionNode != null && !string.IsNullOrEmpty(instructionNode.Value))
                {
                    // The pattern comes from a resource and must define a solutionVersion group.
                    // Replace changes every occurrence of the old version text in the instruction.
                    var versionMatch = Regex.Match(instructionNode.Value, StringResolver.GetString(4106));
                    if (versionMatch.Groups["solutionVersion"].Success)
                    {
                        var oldVersion = versionMatch.Groups["solutionVersion"].Value;
                        instructionNode.Value = instructionNode.Value.Replace(oldVersion, fileVerion);
                        Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - Version {1} of form-file {0} is replaced by {2}.",
                                        newFileName, oldVersion, fileVerion);
                    }
                }

                using (var writer = XmlWriter.Create(templatePathFileName, settings))
                {
                    doc.Save(writer);

                    Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - Template of form-file {0} is saved.", newFileName);
                }
            }

            // Repack XSN-file

            using (var fg = new Talnelio.Common.CabHandler.CabFileGenerator())
            {
                // The cabinet is built inside the unpack folder under the temp file's name. On
                // true it is copied over newXsnToMigrate and the folder is removed. On false no
                // copy is made, newXsnToMigrate keeps the bytes written at the start, and the
                // method still returns true.
                if (fg.Generate(xsnFileShortFolder, xsnFileShortFolder, originalXsnFileName))
                {
                    Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - XSN-file {0} is saved.", newFileName);
                    try
                    {
                        File.Copy(Path.Combine(xsnFileShortFolder, originalXsnFileName), newXsnToMigrate, true);
                        Directory.Delete(xsnFileShortFolder, true);
                    }
                    catch (Exception e)
                    {
                        Log.WriteLine(LogLevel.Debug, "TryModifyXsnfileSetting() - Can't replace Content to Xsn. Error message: {0}.", e);
                    }
                }
            }

        }
        catch (Exception e)
        {
            LogHelper.WriteLevelLog(LogLevel.Debug, "TryModifyXsnfileSetting() - Can't modfiy file {0}. Error: {1}", newFileName, e);
            // A bare throw keeps the original stack trace after the debug log entry.
            throw;
        }

        return true;
    }


    /// <summary>
    /// Changes the caller's form document in memory only. Returns false when the document has no
    /// non-empty mso-contentType instruction or the list has no content type named formName;
    /// otherwise returns true.
    /// </summary>
    internal static bool UpdateListSchema(SPList spList, XmlDocument doc, string formName, string xsnFileName)
    {
        var documentNode = (XmlProcessingInstruction)doc.SelectSingleNode("/processing-instruction('mso-contentType')");

        if (documentNode == null || string.IsNullOrEmpty(documentNode.Value))
        {
            return false;
        }

        var formContentType = spList.ContentTypes[formName];
        if (formContentType == null)
        {
            return false;
        }

        // \042 is a double quote and \x2f a slash, so this captures a site-relative href such as
        // href="/x/y.xsn" and swaps the url for the content type's DocumentTemplate; with no match
        // the instruction stays unchanged.
        var urlMatch = Regex.Match(documentNode.Value, @"href=\042(?<url>\x2f.+?)\042");
        if (urlMatch.Groups["url"].Success)
        {
            documentNode.Value = documentNode.Value.Replace(urlMatch.Groups["url"].Value, formContentType.DocumentTemplate);
        }

        // Each submit-action element that has both attributes gets spFormSubmitUrl from
        // publishTemplateUrl, with ${listUrl} replaced by xsnFileName's folder, and then
        // publishTemplateUrl is removed.
        foreach (XmlNode node in documentNode.OwnerDocument.SelectNodes(@"//xsf:sharePointFormSubmitActionSettings", doc.NS()))
        {
            if (node.Attributes["publishTemplateUrl"] != null && node.Attributes["spFormSubmitUrl"] != null)
            {
                var url = node.Attributes["publishTemplateUrl"];
                var spurl = node.Attributes["spFormSubmitUrl"];
                var val = url.Value;
                // For xsnFileName "/lib/Forms/a.xsn" the folder is "/lib/Forms". A name with no
                // slash gives LastIndexOf -1, and Substring throws.
                var newPath = xsnFileName.Substring(0, xsnFileName.LastIndexOf('/'));
                val =  val.Replace("${listUrl}", newPath);
                spurl.Value = val;
                node.Attributes.Remove(url);
            }
        }
        return true;
    }

    /// <summary>
    /// Records in the web's property bag that xsnFolder maps to source's name, replacing any
    /// earlier entry for that folder, then serializes and saves the whole dictionary.
    /// </summary>
    internal static void SaveContentTypeMapping(SPWeb web, SPContentType source, string xsnFolder)
    {

        const string contentTypeMapSettingName = "MigratedXsnFileSettingMap";

        // Create empty setting Map in SPWeb if it is missing
        if (!web.Properties.ContainsKey(contentTypeMapSettingName))
        {
            // Creating and saving an empty map first means the read below always finds the key.
            web.Properties.Add(contentTypeMapSettingName, WCFUtils.Serialize(new Dictionary<string, string>()));
            web.Properties.Update();
        }

        // Get migrated Content Type Map setting from SPWeb
        var originalSettingValueMap = WCFUtils.Deserialize<Dictionary<string, string>>(web.Properties[contentTypeMapSettingName]);

        // Removing first is needed because Dictionary.Add throws on a key that already exists.
        if (originalSettingValueMap.ContainsKey(xsnFolder))
            originalSettingValueMap.Remove(xsnFolder);

        // Add new item to setting Map
        originalSettingValueMap.Add(xsnFolder, source.Name);

        // Save new setting to SPWeb
        web.Properties[contentTypeMapSettingName] = WCFUtils.Serialize(originalSettingValueMap);

        web.Properties.Update();
    }

    /// <summary>
    /// Returns the content type recorded for xsnFolder, or null if any check fails. The name must
    /// resolve in both AvailableContentTypes and ContentTypes, and its stored key must equal
    /// xsnFolder ignoring case. name is used only in the log line.
    /// </summary>
    internal static SPContentType FindMappedContentType(SPWeb web, string name, string xsnFolder)
    {
        const string contentTypeMapSettingName = "MigratedXsnFileSettingMap";

        SPContentType spct = null;

        // Get migrated Content Type Map setting from SPWeb
        if (!web.Properties.ContainsKey(contentTypeMapSettingName))
        {
            return spct;
        }

        string contentTypeName;
        if (!WCFUtils.Deserialize<Dictionary<string, string>>(web.Properties[contentTypeMapSettingName]).TryGetValue(xsnFolder, out contentTypeName))
        {
            return spct;
        }

        // AvailableContentTypes also includes content types from parent webs, while ContentTypes
        // below holds only this web's own, so both lookups must succeed.
        if (web.AvailableContentTypes[contentTypeName] == null)
        {
            return spct;
        }

        var contentType = web.ContentTypes[contentTypeName];
        if (contentType == null)
        {
            return spct;
        }

        string storedValue;
        // The key name comes from a resource string and is read from the content type's stored XML
        // by TryGetXmlValue.
        if (!TryGetXmlValue(contentType, StringResolver.GetString(4592), out storedValue) || string.Compare(storedValue, xsnFolder, true) != 0)
        {
            return spct;
        }

        spct = contentType;

        Log.WriteLine(LogLevel.Debug, "GetMigratedContentTypeOfXsn() - Name={0}, key={1}: ContentType '{3}' with template '{2}' valid for web-Url={4}",
                    name, xsnFolder, contentType.DocumentTemplateUrl, contentType.Name, web.Url);

        return spct;
    }

    /// <summary>
    /// Looks key up among the root's child elements by element name. Returns false with value empty
    /// when the content type has no XML documents, the entry is missing or empty, or the key is
    /// absent.
    /// </summary>
    internal static bool TryGetXmlValue(SPContentType contentType, string key, out string value)
    {
        value = string.Empty;

        if (contentType.XmlDocuments == null || contentType.XmlDocuments.Count == 0)
        {
            return false;
        }

        var xml = contentType.XmlDocuments[StringResolver.GetString(5758)];
        if (string.IsNullOrEmpty(xml))
        {
            return false;
        }

        var doc = new XmlDocument();
        doc.XmlResolver = null;
        doc.LoadXml(xml);

        var values = new Dictionary<string, string>();
        foreach (XmlNode node in doc.DocumentElement.ChildNodes)
        {
            // Dictionary.Add throws when two children share a name, so the stored document needs
            // unique element names; the exception propagates to the caller.
            values.Add(node.Name, node.InnerText);
        }

        return values.TryGetValue(key, out value);
    }

    /// <summary>
    /// Replaces the content type's keyed XML document with one child element per pair (element name
    /// from the key, text from the value), the layout TryGetXmlValue reads back. Keys must be valid
    /// XML names. Update is not called here, so only the in-memory collection changes.
    /// </summary>
    internal static void StoreKeyValues(SPContentType contentType, Dictionary<string, string> values)
    {
        contentType.XmlDocuments.Delete(StringResolver.GetString(5758));

        var doc = new XmlDocument();
        // The same resource string is the root's namespace URI, which is how XmlDocuments.Delete
        // above and the indexer in TryGetXmlValue find this document.
        var rootElement = doc.CreateElement(StringResolver.GetString(5767), StringResolver.GetString(5758));
        doc.AppendChild(rootElement);

        foreach (var pair in values)
        {
            var element = doc.CreateElement(pair.Key);
            element.InnerText = pair.Value;
            rootElement.AppendChild(element);
        }

        contentType.XmlDocuments.Add(doc);
    }

    public FormTemplateHelper()
    {
    }
}
