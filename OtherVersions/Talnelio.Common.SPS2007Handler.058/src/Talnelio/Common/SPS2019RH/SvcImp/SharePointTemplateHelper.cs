/*
 * Helpers that prepare InfoPath form templates for a SharePoint site. They can browser-enable a
 * template through the farm's Forms service, unpack an XSN cab, rewrite its manifest.xsf and
 * template.xml for a target site, and pack it again. They also rewrite data-source URLs inside a
 * template document. The rest keep a per-web property-bag map from template URL to content type
 * name: SaveContentTypeMapping writes it, and GetMappedContentType reads it back.
 * GetMappedContentType accepts a content type only if the "_metadata_to_property_mappings" entry
 * in its metadata.xml, read by TryGetXmlDocumentValue, matches the template URL;
 * WriteContentTypeXmlDocument builds that metadata.xml.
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

namespace Talnelio.Common.SPS2019RH.SvcImp
{
    internal class SharePointTemplateHelper
   {
	      internal static Boolean TryEnableBrowserFormTemplate(SPFile formTemplate, out String error)
      {
      SPFile file = formTemplate;
      
   Boolean succeeded = false;
   
   error = string.Empty;
   
   try
   {
   // The delegate runs before this call returns, so succeeded and any exception it throws are
   // visible right after it.
   SPSecurity.RunWithElevatedPrivileges(delegate()
   {
   FormsService formsService = SPFarm.Local.Services.GetValue<FormsService>("");
   
   // A template that is already browser-enabled counts as success and is not converted again.
   Boolean browserEnabled = formsService.IsUserFormTemplateBrowserEnabled(file);
   
   if (!browserEnabled)
   {
   ConverterMessageCollection messages;
   messages = formsService.BrowserEnableUserFormTemplate(file);
   
   // The short and detailed texts of every message are joined into one exception, which the catch
   // below turns into the error output.
   if (messages.ContainsFailure)
   {
   StringBuilder builder = new StringBuilder();
   
   foreach (ConverterMessage message in messages)
   {
   builder = builder.AppendFormat("{0}{1}", message.ShortMessage, message.DetailedMessage);
   }
   
   throw new Exception(builder.ToString());
   }
   
   succeeded = true;
   }
   else
   {
   succeeded = true;
   }
   });
   }
   catch (Exception ex)
   {
   error = ex.Message;
   
   succeeded = false;
   
   // Failures are logged and returned as false, never rethrown.
   Log.WriteLine(LogLevel.Normal, "{1} ({0}): Failed to set UserFormTemplateBrowserEnabled to enabled. Error: {2}", file.Name, file.Url, ex);
   }
   
   return succeeded;
      }

	        internal static Boolean RepackCabWithManifest(Byte[] content, String solutionVersion, String packageName, String siteUrl, String solutionFormatVersion, out String packagePath)
      {
      String cabName, extractDirectory, manifestPath;
      XmlDocument document;
      XmlElement root;
      XmlNamespaceManager namespaceManager;      
   // GetTempFileName creates an empty file. The same path holds the original bytes and, once
   // repacking succeeds, the rebuilt package, and it is what the caller gets back.
   packagePath = System.IO.Path.GetTempFileName();
   
   try
   {
   Utils.WriteAllBytes(packagePath, content);
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Updating package for site {1}, format version {2}, solution version {3}", packageName, siteUrl, solutionFormatVersion, solutionVersion);
   
   cabName = System.IO.Path.GetFileName(packagePath);
   
   // GetTempPath ends with a separator, so a temp file "tmpA1.tmp" gives the folder "<temp>tmpA1".
   extractDirectory = System.IO.Path.GetTempPath() + System.IO.Path.GetFileNameWithoutExtension(packagePath);
   
   // A leftover folder of that name is removed so extraction starts empty.
   if (Directory.Exists(extractDirectory))
   {
   Directory.Delete(extractDirectory, true);
   }
   
   Directory.CreateDirectory(extractDirectory);
   
   using (CabFileExtractor extractor = new CabFileExtractor())
   {
   extractor.ExtractFiles(packagePath, extractDirectory);
   }
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "Extracting contents for {0}", packageName);
   
   // With no resolver, loading does not fetch external DTDs or entities.
   document = new XmlDocument { XmlResolver = null };
   
   manifestPath = Path.Combine(extractDirectory, "manifest.xsf");
   
   document.Load(manifestPath);
   
   root = document.DocumentElement;
   
   namespaceManager = new XmlNamespaceManager(document.NameTable);
   
   namespaceManager.AddNamespace("ns", "urn:schemas-example:namespace");
   
   namespaceManager.AddNamespace("xsf", "http://schemas.microsoft.com/office/infopath/2003");
   
   if (root.Attributes["solutionVersion"] != null)
   {
   root.RemoveAttribute("solutionVersion");
   }
   
   if (root.Attributes["xml:tag"] != null)
   {
   root.RemoveAttribute("xml:tag");
   }
   
   if (root.Attributes["hll:tag"] != null)
   {
   root.RemoveAttribute("hll:tag");
   }
   
   // This stays empty unless the publication identifier is rewritten below; it also decides
   // whether template.xml is edited at all.
   String upgradedIdentifier = String.Empty;
   
   if (root.Attributes["publicationIdentifier"] != null)
   {
   // The split drops the prefix. "PublicationIdentifier:siteA:form1" gives one part,
   // "siteA:form1", which splits to ["siteA","form1"]. With siteUrl "siteB" the result is
   // "PublicationIdentifier:siteB:form1-UpgradedAt-<UTC time>". Any other part count leaves the
   // attribute as it is.
   String[] identifierParts = root.Attributes["publicationIdentifier"].Value.Split(new string[1] { "PublicationIdentifier:" }, StringSplitOptions.RemoveEmptyEntries);
   
   if (identifierParts.Length == 1)
   {
   String[] urlParts = identifierParts[0].Split(StringSplits.Colon);
   
   String oldUrl = urlParts[0];
   
   // The comparison ignores case, so the identifier is rewritten only when the site really
   // differs.
   if (!oldUrl.ToUpper().Equals(siteUrl.ToUpper()))
   {
   urlParts[0] = siteUrl;
   
   upgradedIdentifier = "PublicationIdentifier:" + String.Join(":", urlParts) + "-UpgradedAt-" + DateTime.UtcNow.ToString("yyyy-MM-ddThh:mm:ss.fffZ");
   
   root.Attributes["publicationIdentifier"].Value = upgradedIdentifier;
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Changed the URL of the beginning of the PublicationIdentifier to the new URL.  Old URL: {1} New URL: {2}", packageName, oldUrl, upgradedIdentifier);
   }
   }
   }
   
   // Only the first file entry whose href contains 'template.xml' is used. Only attributes it
   // already has are overwritten; none are added.
   String templateXPath = "//xsf:files/xsf:file[contains(@href, 'template.xml')]";
   
   XmlNode templateNode = root.SelectSingleNode(templateXPath, namespaceManager);
   
   if (templateNode != null)
   {
   if (templateNode.Attributes["solutionVersion"] != null)
   {
   templateNode.Attributes["solutionVersion"].Value = solutionVersion;
   }
   
   if (templateNode.Attributes["xml:tag"] != null)
   {
   templateNode.Attributes["xml:tag"].Value = packageName;
   }
   
   if (templateNode.Attributes["publicationIdentifier"] != null)
   {
   templateNode.Attributes["publicationIdentifier"].Value = siteUrl;
   }
   
   if (templateNode.Attributes["solutionFormatVersion"] != null)
   {
   templateNode.Attributes["solutionFormatVersion"].Value = solutionFormatVersion;
   }
   
   if (templateNode.Attributes["hll:tag"] != null)
   {
   templateNode.Attributes["hll:tag"].Value = "Form Template v1.2+";
   }
   }
   
   String sampleDataXPath = "//xsf:files/xsf:file[contains(@href, 'sampledata.xml')]";
   
   XmlNode sampleDataNode = root.SelectSingleNode(sampleDataXPath, namespaceManager);
   
   if (sampleDataNode != null)
   {
   if (sampleDataNode.Attributes["xml:tag"] != null)
   {
   sampleDataNode.Attributes["xml:tag"].Value = siteUrl;
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Updated the xml:tag for sampledata.xml with the new site URL: {1}", packageName, siteUrl);
   }
   }
   
   // One settings object serves both saves, so manifest.xsf and template.xml are written indented
   // in the same way.
   XmlWriterSettings writerSettings = new XmlWriterSettings { Indent = true, NewLineChars = Environment.NewLine };
   
   using (XmlWriter writer = XmlWriter.Create(manifestPath, writerSettings))
   {
   document.Save(writer);
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Saved manifest.xsf", packageName);
   }
   
   if (!String.IsNullOrEmpty(upgradedIdentifier))
   {
   String templatePath = System.IO.Path.Combine(extractDirectory, "template.xml");
   
   // The same XmlDocument is reused, so loading discards the manifest content already saved above.
   document.Load(templatePath);
   
   XmlProcessingInstruction instruction = (XmlProcessingInstruction)document.SelectSingleNode(".//processing-instruction('mso-infoPath-solutionDataSources')");
   
   if (instruction != null)
   {
   if (!String.IsNullOrEmpty(instruction.Value))
   {
   Match match = System.Text.RegularExpressions.Regex.Match(instruction.Value, @"(((((h|H)(t|T)|(f|F))(t|T)(p|P)((s|S)?)\:\/\/)([^\/?#]*)))");
   
   if (match.Success)
   {
   String oldUrl = match.Value;
   
   instruction.Value = instruction.Value.Replace(oldUrl, upgradedIdentifier);
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Updated the EmailDocumentLibrary / EmailDocumentLibraryUrl with the new URL: Old URL: {1} New URL: {2}", packageName, oldUrl, upgradedIdentifier);
   }
   }
   }
   
   using (XmlWriter writer = XmlWriter.Create(templatePath, writerSettings))
   {
   document.Save(writer);
   
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Saved template.xml", packageName);
   }
   }
   
   using (CabFileGenerator generator = new CabFileGenerator())
   {
   // The new cab is written into the extract folder and then copied over packagePath. If Generate
   // returns false, packagePath still holds the original bytes and the folder is left in place.
   if (generator.Generate(extractDirectory, extractDirectory, cabName))
   {
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "{0}: Creating new XSN package.", packageName);
   
   try
   {
   File.Copy(System.IO.Path.Combine(extractDirectory, cabName), packagePath, true);
   
   Directory.Delete(extractDirectory, true);
   }
   catch (Exception copyException)
   {
   // A copy or cleanup failure is only logged, and the method still returns true.
   Log.WriteLine(LogLevel.Normal, "Xsn package: ", "Error copying xsn file over.  Error: {0} ", copyException);
   }
   }
   }
   }
   catch (Exception e)
   {
   LogHelper.LogWithLevel(LogLevel.Normal, "Error updating xsn package {0}, {1}", packageName, e);
   
   // Any other failure is logged and rethrown, so the method never returns false.
   throw;
   }
   
   return true;
      }

	        /// <summary>
	        /// Returns false if the template has no solutionDataSources instruction, if the
	        /// instruction is empty, or if the list has no content type of that name. Otherwise it
	        /// returns true, even when nothing is replaced.
	        /// </summary>
	        internal static Boolean UpdateTemplateReferences(SPList list, XmlDocument document, String contentTypeName, String url)
      {
      String instructionValue;
      
   SPContentType contentType;
   
   contentType = null;
   
   XmlProcessingInstruction instruction = (XmlProcessingInstruction)document.SelectSingleNode(".//processing-instruction('mso-infoPath-solutionDataSources')");
   
   if (instruction == null)
   {
   return false;
   }
   
   if (String.IsNullOrEmpty(instruction.Value))
   {
   return false;
   }
   
   instructionValue = instruction.Value;
   
   contentType = list.ContentTypes[contentTypeName];
   
   if (contentType == null)
   {
   return false;
   }
   
   // "host" names two nested groups; the text captured under that name is replaced by the content
   // type's DocumentTemplate value.
   Match match = System.Text.RegularExpressions.Regex.Match(instructionValue, @"(?<host>(?:(?<scheme>(?:(?:h|H)(?:t|T)|(?:f|F))(?:t|T)(?:p|P)(?:(?:s|S)?))\:\/\/)(?:(?<user>(?:(?!\@|:).)*)\@)?(?<host>(?:(?!:\d)(?!\/).)*)(?::(?<port>\d+))?)");
   
   if (match.Groups["host"].Success)
   {
   instruction.Value = instruction.Value.Replace(match.Groups["host"].Value, contentType.DocumentTemplate);
   }
   
   // Only elements that carry an attribute named hll:tag are visited. Each one that has both
   // publicationIdentifier and xml:tag gets its xml:tag rewritten and loses its
   // publicationIdentifier.
   foreach (XmlNode node in instruction.OwnerDocument.SelectNodes("//*[@*[name()='hll:tag']]"))
   {
   if (node.Attributes["publicationIdentifier"] != null)
   {
   if (node.Attributes["xml:tag"] != null)
   {
   XmlAttribute sourceAttribute = node.Attributes["publicationIdentifier"];
   
   var targetAttribute = node.Attributes["xml:tag"];
   
   var value = sourceAttribute.Value;
   
   var baseUrl = url.Substring(0, url.LastIndexOf('/'));
   
   value = value.Replace("file://", baseUrl);
   
   targetAttribute.Value = value;
   
   node.Attributes.Remove(sourceAttribute);
   }
   }
   }
   
   return true;
      }

	        internal static void SaveContentTypeMapping(SPWeb web, SPContentType contentType, String templateUrl)
      {
      Boolean hasMappings = web.Properties.ContainsKey("DocumentTemplateContentTypeMappings");

// An empty serialized map is stored and saved first, so the read below always finds the key.
if (!hasMappings)
{
Dictionary<String, String> emptyMappings = new Dictionary<String, String>();

web.Properties.Add("DocumentTemplateContentTypeMappings", WCFUtils.Serialize(emptyMappings));

web.Properties.Update();
}

Dictionary<String, String> mappings = WCFUtils.Deserialize<Dictionary<String, String>>(web.Properties["DocumentTemplateContentTypeMappings"]);

// Removing before adding keeps one entry per template URL, with the latest content type name
// winning.
if (mappings.ContainsKey(templateUrl))
{
mappings.Remove(templateUrl);
}

mappings.Add(templateUrl, contentType.Name);

web.Properties["DocumentTemplateContentTypeMappings"] = WCFUtils.Serialize(mappings);

web.Properties.Update();
      }

	        internal static SPContentType GetMappedContentType(SPWeb web, String name, String templateUrl)
      {
      SPContentType result = null;
   
   Boolean hasMappings = web.Properties.ContainsKey("DocumentTemplateContentTypeMappings");
   
   if (hasMappings)
   {
   String contentTypeName;
   
   Boolean found = WCFUtils.Deserialize<Dictionary<String, String>>(web.Properties["DocumentTemplateContentTypeMappings"]).TryGetValue(templateUrl, out contentTypeName);
   
   if (found)
   {
   // AvailableContentTypes also covers types inherited from parent webs. The indexer below only
   // finds types defined on this web, so both checks must pass.
   if (web.AvailableContentTypes[contentTypeName] != null)
   {
   SPContentType candidate = web.ContentTypes[contentTypeName];
   
   if (candidate != null)
   {
   String mappedUrl;
   
   if (TryGetXmlDocumentValue(candidate, "_metadata_to_property_mappings", out mappedUrl))
   {
   // The stored mapping URL must match templateUrl, ignoring case; otherwise the method returns
   // null.
   if (String.Compare(mappedUrl, templateUrl, true) == 0)
   {
   result = candidate;
   
   Log.WriteLine(LogLevel.Normal, "{0}: Found content type; using {1}, {2} for {3}.", name, templateUrl, candidate.DocumentTemplateUrl, candidate.Name, web.Url);
   }
   }
   }
   }
   }
   }
   
   return result;
      }

	        internal static Boolean TryGetXmlDocumentValue(SPContentType contentType, String key, out String value)
      {
      SPXmlDocumentCollection xmlDocuments;
   
   String metadataXml;
   
   value = string.Empty;
   
   xmlDocuments = contentType.XmlDocuments;
   
   if (xmlDocuments == null)
   {
   return false;
   }
   
   // A collection that is present but empty is treated as having no metadata.
   if (((SPBaseCollection)contentType.XmlDocuments).Count == 0)
   {
   return false;
   }
   
   metadataXml = contentType.XmlDocuments["metadata.xml"];
   
   if (String.IsNullOrEmpty(metadataXml))
   {
   return false;
   }
   
   XmlDocument metadataDocument = new XmlDocument { XmlResolver = null };
   
   metadataDocument.LoadXml(metadataXml);
   
   Dictionary<String, String> values = new Dictionary<String, String>();
   
   // Each child node of the root becomes one name/text pair. A repeated child name makes Add
   // throw.
   foreach (XmlNode node in metadataDocument.DocumentElement.ChildNodes)
   {
   values.Add(node.Name, node.InnerText);
   }
   
   // On a miss, TryGetValue resets value to null, replacing the empty string set above.
   if (values.TryGetValue(key, out value))
   {
   return true;
   }
   
   return false;
      }

	        internal static void WriteContentTypeXmlDocument(SPContentType contentType, Dictionary<String, String> values)
      {
      // Any existing metadata.xml is removed first, so the new one fully replaces the old values.
      contentType.XmlDocuments.Delete("metadata.xml");
   
   XmlDocument metadataDocument = new XmlDocument();
   
   // The root is <metadata> in the "metadata.xml" namespace; the child elements below are created
   // with no namespace, and each key must be a valid XML name.
   XmlElement metadataElement = metadataDocument.CreateElement("metadata", "metadata.xml");
   
   metadataDocument.AppendChild(metadataElement);
   
   foreach (KeyValuePair<String, String> entry in values)
   {
   XmlElement element = metadataDocument.CreateElement(entry.Key);
   
   element.InnerText = entry.Value;
   
   metadataElement.AppendChild(element);
   }
   
   contentType.XmlDocuments.Add(metadataDocument);
      }
    }
}
