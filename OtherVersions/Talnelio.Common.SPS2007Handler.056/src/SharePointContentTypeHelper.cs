/*
 * Helpers that prepare InfoPath form templates and keep content-type bookkeeping on SharePoint
 * webs. UpdateCabTemplateManifest unpacks an archive into a temp folder, rewrites attributes in
 * its XML files, and repacks it into a temp file whose path it returns. UpdateXmlTemplateLinks
 * rewrites links in an already loaded XML document, in memory only. TryEnableBrowserForm asks the
 * farm forms service to browser-enable a stored template. SaveContentTypeMapping and
 * FindMappedContentType share one serialized dictionary in the web property bag.
 * StoreContentTypeXmlDocument writes name/value pairs into a content-type XML document, and
 * TryGetContentTypeProperty reads them back under the same StringTable key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Office.InfoPath.Server.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Talnelio.Common;
using Talnelio.Common.CabHandler;

internal class SharePointContentTypeHelper
{
   /// <summary>
   /// Returns true when the template was already enabled or its conversion reported no failure.
   /// Otherwise it returns false with the exception text in errorMessage, since every error lands
   /// in the catch below, including the one thrown inside the delegate.
   /// </summary>
   internal static bool TryEnableBrowserForm(SPFile spFile, out string errorMessage)
   {
      errorMessage = string.Empty;
      bool succeeded = true;
      try
      {
         // The delegate runs synchronously within this call, so the assignment to succeeded and
         // any exception thrown inside it reach this method before it returns.
         SPSecurity.RunWithElevatedPrivileges(delegate()
         {
            ConverterMessageCollection msgs;
            FormsService fService = SPFarm.Local.Services.GetValue<FormsService>("");
            // Conversion is skipped for a template that is already enabled, and only a converter
            // result containing a failure becomes an exception.
            bool enableUserFormTemplate = fService.IsUserFormTemplateBrowserEnabled(spFile);
            if (!enableUserFormTemplate)
            {
               msgs = fService.BrowserEnableUserFormTemplate(spFile);
               if (msgs.ContainsFailure)
               {
                  StringBuilder messages = new StringBuilder();
                  // Every converter message goes into the combined text, not just the failing
                  // ones, each formatted by entry 1915 from its short and detailed parts.
                  foreach (ConverterMessage message in msgs)
                  {
                     messages = messages.AppendFormat(StringTable.Get(1915), message.ShortMessage, message.DetailedMessage);
                  }
                  throw new Exception(messages.ToString());
               }
            }
            succeeded = true;
         });
      }
      catch (Exception ex)
      {
         errorMessage = ex.Message;
         Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3567), spFile.Name, spFile.Url, ex);
         succeeded = false;
      }
      return succeeded;
   }

   /// <summary>
   /// Returns true or throws; it has no false path. newCabFilePath is assigned first, so the caller
   /// has the temp file path even when an exception escapes. After the first write, that file holds
   /// the input bytes until the repacked archive is copied over it.
   /// </summary>
   internal static bool UpdateCabTemplateManifest(byte[] arrFile, string strFileName, string strListName, string strFormName, string webUrl, out string newCabFilePath)
   {
      newCabFilePath = Path.GetTempFileName();
      try
      {
         Talnelio.Common.Utils.WriteAllBytes(newCabFilePath, arrFile);
         Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(3339), strListName, strFormName, webUrl, strFileName);

         string cabFileName = Path.GetFileName(newCabFilePath);
         // The working folder is in the temp directory and is named after the temp file without
         // its extension, e.g. tmp5A3.tmp gives a folder tmp5A3. Any folder already there is
         // deleted so that stale files are not repacked.
         string pathToSave = Path.GetTempPath() + Path.GetFileNameWithoutExtension(newCabFilePath);

         if (Directory.Exists(pathToSave))
            Directory.Delete(pathToSave, true);
         Directory.CreateDirectory(pathToSave);
         using (var cabExtractor = new CabFileExtractor())
         {
            cabExtractor.ExtractFiles(newCabFilePath, pathToSave);
         }
         Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(702), strListName);
         string sManifestfilePath = Path.Combine(pathToSave, StringTable.Get(523));
         XmlDocument manifestXML = new XmlDocument();
         // With no resolver, Load does not fetch external DTDs or entities that the file refers
         // to.
         manifestXML.XmlResolver = null;
         manifestXML.Load(sManifestfilePath);

         XmlElement rootNode = manifestXML.DocumentElement;

         XmlNamespaceManager nsmgr = new XmlNamespaceManager(manifestXML.NameTable);
         nsmgr.AddNamespace(StringTable.Get(531), StringTable.Get(535));
         nsmgr.AddNamespace(StringTable.Get(742), StringTable.Get(763));
         if (rootNode.Attributes[StringTable.Get(536)] != null)
            rootNode.RemoveAttribute(StringTable.Get(536));
         if (rootNode.Attributes[StringTable.Get(940)] != null)
            rootNode.RemoveAttribute(StringTable.Get(940));
         if (rootNode.Attributes[StringTable.Get(953)] != null)
            rootNode.RemoveAttribute(StringTable.Get(953));

         string formName = string.Empty;
         // The root attribute is rewritten only when it splits into exactly one non-empty entry
         // whose first StringSplits.Colon field differs, ignoring case, from strFormName. E.g.
         // fields X and Y with strFormName Z become Z and Y, joined by entry 1007, wrapped in
         // entries 948 and 993, then followed by the UTC time in format 995. A non-empty formName
         // is what later triggers the rewrite of the second file.
         if (rootNode.Attributes[StringTable.Get(10461)] != null)
         {
            string[] products = rootNode.Attributes[StringTable.Get(10461)].Value.Split(new string[] { StringTable.Get(948) }, StringSplitOptions.RemoveEmptyEntries);
            if (products.Length == 1)
            {
               string[] formAttrib = products[0].Split(StringSplits.Colon);
               string formattribName = formAttrib[0];
               if (string.Compare(formattribName, strFormName, true) != 0)
               {
                  formAttrib[0] = strFormName;
                  formName = StringTable.Get(948) + string.Join(StringTable.Get(1007), formAttrib) + StringTable.Get(993) + DateTime.UtcNow.ToString(StringTable.Get(995));
                  rootNode.Attributes[StringTable.Get(10461)].Value = formName;
                  Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(1015), strListName, formattribName, formName);
               }
            }
         }

         string xpath = StringTable.Get(778);
         // Each of these attributes is overwritten only if it already exists; missing ones are not
         // added, and a missing node skips this step entirely.
         XmlNode deployNode = rootNode.SelectSingleNode(xpath, nsmgr);
         if (deployNode != null)
         {
            if (deployNode.Attributes[StringTable.Get(142)] != null)
               deployNode.Attributes[StringTable.Get(142)].Value = strFileName;
            if (deployNode.Attributes[StringTable.Get(131)] != null)
               deployNode.Attributes[StringTable.Get(131)].Value = strListName;
            if (deployNode.Attributes[StringTable.Get(10461)] != null)
               deployNode.Attributes[StringTable.Get(10461)].Value = strFormName;
            if (deployNode.Attributes[StringTable.Get(152)] != null)
               deployNode.Attributes[StringTable.Get(152)].Value = webUrl;
            if (deployNode.Attributes[StringTable.Get(148)] != null)
               deployNode.Attributes[StringTable.Get(148)].Value = StringTable.Get(226);
         }

         xpath = StringTable.Get(230);
         XmlNode dataSetNode = rootNode.SelectSingleNode(xpath, nsmgr);
         if (dataSetNode != null)
         {
            if (dataSetNode.Attributes[StringTable.Get(45)] != null)
            {
               dataSetNode.Attributes[StringTable.Get(45)].Value = strFormName;
               Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(37), strListName, strFormName);
            }
         }
         // These settings are reused for the second file's writer below, so both files are saved
         // indented.
         XmlWriterSettings settings = new XmlWriterSettings();
         settings.Indent = true;
         settings.NewLineChars = Environment.NewLine;
         using (XmlWriter writer = XmlWriter.Create(sManifestfilePath, settings))
         {
            manifestXML.Save(writer);
            Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(20), strListName);
         }

         if (!string.IsNullOrEmpty(formName))
         {
            string xsnWebFormFile = Path.Combine(pathToSave, StringTable.Get(420));
            // Loading the second file replaces the manifest in memory, which is fine because the
            // manifest was already saved above.
            manifestXML.Load(xsnWebFormFile);
            XmlProcessingInstruction oPI = (XmlProcessingInstruction)manifestXML.SelectSingleNode(StringTable.Get(433));

            if (oPI != null && !string.IsNullOrEmpty(oPI.Value))
            {
               // Only the text captured by the named group is swapped. Replace changes every
               // occurrence of that text in the instruction, not just the matched position.
               System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(oPI.Value, StringTable.Get(481));
               if (match.Groups[StringTable.Get(10461)].Success)
               {
                  string pathValue = match.Groups[StringTable.Get(10461)].Value;
                  oPI.Value = oPI.Value.Replace(pathValue, formName);
                  Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(458), strListName, pathValue, formName);
               }
            }

            using (XmlWriter writer = XmlWriter.Create(xsnWebFormFile, settings))
            {
               manifestXML.Save(writer);
               Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(309), strListName);
            }
         }

         using (var cabMaker = new CabFileGenerator())
         {
            // Generate writes an archive named cabFileName inside the working folder, which is
            // then copied over newCabFilePath. If Generate returns false, the temp file keeps the
            // original bytes and the folder stays. Copy or delete errors are logged and swallowed,
            // so the method still returns true.
            if (cabMaker.Generate(pathToSave, pathToSave, cabFileName))
            {
               Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(325), strListName);
               try
               {
                  File.Copy(Path.Combine(pathToSave, cabFileName), newCabFilePath, true);
                  Directory.Delete(pathToSave, true);
               }
               catch (Exception ex)
               {
                  Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(3366), StringTable.Get(1681), ex);
               }
            }
         }

      }
      catch (Exception GeneralException)
      {
         // Any earlier failure is logged with the list name and rethrown unchanged.
         LogHelper.LogWithLevel(LogLevel.Info, StringTable.Get(1757), strListName, GeneralException);
         throw;
      }
      return true;
   }

   /// <summary>
   /// Edits xmlDoc in memory only. Returns false with no changes when the processing instruction is
   /// missing or empty, or when the list has no content type of that name. Otherwise returns true,
   /// even if neither the regex nor the node loop changed anything.
   /// </summary>
   internal static bool UpdateXmlTemplateLinks(SPList item, XmlDocument xmlDoc, string strContentTypeName, string webUrl)
   {
      XmlProcessingInstruction oPI = (XmlProcessingInstruction)xmlDoc.SelectSingleNode(StringTable.Get(433));
      if (oPI == null || string.IsNullOrEmpty(oPI.Value))
         return false;

      string oPIValue = oPI.Value;
      SPContentType contentType = item.ContentTypes[strContentTypeName];
      if (contentType == null)
         return false;

      System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(oPIValue, StringTable.Get(1548));
      if (match.Groups[StringTable.Get(5629)].Success)
      {
         // Every occurrence of the captured text in the instruction becomes the content type's
         // document template.
         oPI.Value = oPI.Value.Replace(match.Groups[StringTable.Get(5629)].Value, contentType.DocumentTemplate);
      }

      var xmlNodes = oPI.OwnerDocument.SelectNodes(StringTable.Get(1559));
      foreach (XmlNode xmlNode in xmlNodes)
      {
         // Only nodes carrying both attributes change. The value of attribute 10461, with token
         // 9636 replaced by webPath, moves into attribute 5593, and 10461 is then removed.
         if (xmlNode.Attributes[StringTable.Get(10461)] != null)
         {
            if (xmlNode.Attributes[StringTable.Get(5593)] != null)
            {
               XmlAttribute attrsIdLookUp = xmlNode.Attributes[StringTable.Get(10461)];
               XmlAttribute attrsValueLookup = xmlNode.Attributes[StringTable.Get(5593)];
               string strAttributeValue = attrsIdLookUp.Value;
               // webPath drops the last segment of webUrl, e.g. /sites/a/Lists gives /sites/a.
               // webUrl must contain '/', because LastIndexOf returns -1 otherwise and Substring
               // throws.
               string webPath = webUrl.Substring(0, webUrl.LastIndexOf('/'));
               strAttributeValue = strAttributeValue.Replace(StringTable.Get(9636), webPath);
               attrsValueLookup.Value = strAttributeValue;
               xmlNode.Attributes.Remove(attrsIdLookUp);
            }
         }
      }

      return true;
   }

   /// <summary>
   /// If the bag entry is missing, it is first saved as an empty serialized dictionary so the read
   /// below finds it, which means a first call updates the bag twice. strSiteId then maps to
   /// contentType.Name, replacing any earlier mapping.
   /// </summary>
   internal static void SaveContentTypeMapping(SPWeb web, SPContentType contentType, string strSiteId)
   {
      bool PropertyBagContainsKey = web.Properties.ContainsKey(StringTable.Get(1636));

      if (!PropertyBagContainsKey)
      {
         Dictionary<string, string> dictionaryToAdd = new Dictionary<string, string>();
         web.Properties.Add(StringTable.Get(1636), WCFUtils.Serialize(dictionaryToAdd));
         web.Properties.Update();
      }

      var existingDictionaryObject = WCFUtils.Deserialize<Dictionary<string, string>>(web.Properties[StringTable.Get(1636)]);
      if (existingDictionaryObject.ContainsKey(strSiteId))
      {
         existingDictionaryObject.Remove(strSiteId);
      }
      existingDictionaryObject.Add(strSiteId, contentType.Name);
      web.Properties[StringTable.Get(1636)] = WCFUtils.Serialize(existingDictionaryObject);
      web.Properties.Update();
   }

   /// <summary>
   /// Returns null unless every check passes: the bag entry exists, it maps strSiteId to a name,
   /// that name is available at the web, the web's own ContentTypes has it, and the stored property
   /// 1627 equals strSiteId ignoring case. A type available only through a parent web passes the
   /// availability check but still yields null.
   /// </summary>
   internal static SPContentType FindMappedContentType(SPWeb web, string strListName, string strSiteId)
   {
      SPContentType contentType = null;

      string strContentTypeName;
      if (web.Properties.ContainsKey(StringTable.Get(1636))
            && WCFUtils.Deserialize<Dictionary<string, string>>(web.Properties[StringTable.Get(1636)]).TryGetValue(strSiteId, out strContentTypeName)
            && web.AvailableContentTypes[strContentTypeName] != null) //content type should be available at the web
      {
         SPContentType mappedContentType = web.ContentTypes[strContentTypeName];
         string strTemplateUrl;
         if (mappedContentType != null
               && TryGetContentTypeProperty(mappedContentType, StringTable.Get(1627), out strTemplateUrl)
               && string.Compare(strTemplateUrl, strSiteId, true) == 0)
         {
            contentType = mappedContentType;
            Talnelio.Common.Log.WriteLine(LogLevel.Info, StringTable.Get(1956), strListName, strSiteId, contentType.DocumentTemplateUrl, contentType.Name, web.Url);
         }
      }
      return contentType;
   }

   /// <summary>
   /// Maps each child element name of the document stored under entry 2013 to its inner text, then
   /// looks up propertyName. Returns false when there are no documents, the entry is empty, or the
   /// name is absent; on an absent name TryGetValue leaves propertyValue null, not empty. A
   /// repeated element name makes Add throw.
   /// </summary>
   internal static bool TryGetContentTypeProperty(SPContentType item, string propertyName, out string propertyValue)
   {
      propertyValue = string.Empty;
      if (item.XmlDocuments == null || item.XmlDocuments.Count == 0)
      {
         return false;
      }

      string strItemXml = item.XmlDocuments[StringTable.Get(2013)];
      if (string.IsNullOrEmpty(strItemXml))
      {
         return false;
      }

      XmlDocument doc = new XmlDocument();
      doc.LoadXml(strItemXml);

      Dictionary<string, string> lstContentType = new Dictionary<string, string>();
      foreach (XmlNode node in doc.DocumentElement.ChildNodes)
      {
         lstContentType.Add(node.Name, node.InnerText);
      }

      return lstContentType.TryGetValue(propertyName, out propertyValue);
   }

   /// <summary>
   /// Replaces the document under entry 2013 with a new one whose root element carries that
   /// namespace, which is the key TryGetContentTypeProperty reads. Each dictionary pair becomes a
   /// child element with no namespace, the key as its name and the value as its text, so keys must
   /// be valid XML names. No Update is called on the content type here.
   /// </summary>
   internal static void StoreContentTypeXmlDocument(SPContentType item, Dictionary<string, string> dictDocumentTemplate)
   {
      item.XmlDocuments.Delete(StringTable.Get(2013));

      XmlDocument doc = new XmlDocument();
      XmlElement rootNode = doc.CreateElement(StringTable.Get(1812), StringTable.Get(2013));
      doc.AppendChild(rootNode);
      foreach (KeyValuePair<string, string> item1 in dictDocumentTemplate)
      {
         XmlElement node = doc.CreateElement(item1.Key);
         node.InnerText = item1.Value;
         rootNode.AppendChild(node);
      }
      item.XmlDocuments.Add(doc);
   }
}
