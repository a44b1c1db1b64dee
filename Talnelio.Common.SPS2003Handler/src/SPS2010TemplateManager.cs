/*
 * Reads SharePoint web templates stored as .wsp packages in a site's template gallery list and
 * turns each into an SPWebTemplate carrying its base template identity, list configurations and
 * content types. GetSiteTemplatesLists finds the gallery list and maps its items by file name. For
 * each web service template whose Title plus ".wsp" matches a file, it calls
 * SetSiteCustomTemplateListTemplateAndConfig with the file URL. That method opens the package,
 * reads the site definition's WebTemplate element and ONet.xml, then walks each list template
 * feature to build list configurations, content types and fields. Parsed content types and field
 * dictionaries are assembled by ModelObject into SPContentTypeData with hand-built schema XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPS2007Handler.ContentTypes;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Extends the 2007 template manager by overriding how Quick Launch lists, custom template
    /// configuration and the site template list are read, and adds content type and field parsing
    /// for packaged templates.
    /// </summary>
    public class SPS2010TemplateManager : SPS2007TemplateManager
    {
        /// <summary>
        /// Only logs after the base constructor has taken the manager; state used later, such as
        /// _manager, is inherited.
        /// </summary>
        public SPS2010TemplateManager(SPSContentsManagerBase manager)
            : base(manager)
        {
            LogWriteLine("Initiated SPS2010TemplateManager");
        }

        /// <summary>
        /// Collects page names under the Libraries, Discussions and Lists navigation bars of an
        /// ONet manifest; the names are later passed to the list template readers. Any failure is
        /// logged as a warning and the names gathered so far are returned, possibly none.
        /// </summary>
        protected override List<string> GetQuickLaunchEnabledListsFromSiteManifest(XmlNode manifest)
        {
            List<string> list = new List<string>();

            try
            {
                XmlNamespaceManager xmlNsMgr = new XmlNamespaceManager(manifest.OwnerDocument.NameTable);
                // NavBar elements are in the SharePoint schema namespace, so the XPath queries
                // below match nothing unless this prefix is bound.
                xmlNsMgr.AddNamespace("sln", "http://schemas.microsoft.com/sharepoint/");

                XmlNodeList navBars = manifest.SelectNodes("sln:NavBars/sln:NavBar", xmlNsMgr);
                if (navBars != null)
                {
                    foreach (XmlNode navBar in navBars)
                    {
                        string name = ResourceReader.GetNodeAttr(navBar, "Name");
                        // string.Compare without options is case-sensitive, so a bar named "lists"
                        // would not match; bars with other names are ignored.
                        if (string.Compare(name, "Libraries") == 0 || string.Compare(name, "Discussions") == 0 || string.Compare(name, "Lists") == 0)
                        {
                            foreach (XmlNode enabledNode in navBar.SelectNodes("sln:NavBarPage", xmlNsMgr))
                            {
                                // Names are not deduplicated, so a page listed under two bars
                                // appears twice.
                                list.Add(ResourceReader.GetNodeAttr(enabledNode, "Name"));
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                WriteLogERWarning("Failed to read Quick Launch property of lists from custom template for site (manifest.xml).", exp);
            }

            return list;
        }

        /// <summary>
        /// Fills wt from one custom template package. A url starting with "http" is first
        /// downloaded to a temp file; any other value is opened as a local path. Throws
        /// SPS2003HandlerException when the download fails and returns early with a warning when no
        /// site definition feature is found. The package is disposed in the finally block on every
        /// path.
        /// </summary>
        protected override void SetSiteCustomTemplateListTemplateAndConfig(SPWebTemplate wt, string templateName, string url, uint lcid)
        {
            if (url.StartsWith("http"))
            {
                // GetTempFileName creates an empty file whose path then receives the download.
                string tempFile = Path.GetTempFileName();
                if (!SaveSiteTemplateToFile(url, tempFile))
                    throw new SPS2003HandlerException("Failed to download the custom template file '{0}'", url);
                url = tempFile;
            }

            WSPPackage wsp = null;
            try
            {
                wsp = new WSPPackage(url);
                // Taking element [0] expects GetFeature to return at least one entry; an empty
                // name is then treated as no site definition.
                string manifestName = wsp.GetFeature(WSPElementType.SiteDefinition)[0];
                if (string.IsNullOrEmpty(manifestName))
                {
                    WriteLogERWarning("Site definition feature not found in the custom template '{0}'", templateName);
                    return;
                }
                // Feature configuration for web custom template. 
                XmlDocument feature = wsp.LoadAsXmlDocument(manifestName);
                // The feature Id stays Guid.Empty when the attribute is missing or empty; a
                // malformed value makes the Guid constructor throw out of this method.
                Guid webfeatureId = Guid.Empty;
                string guidstring = XmlUtils.GetNodeAttrStr(feature.DocumentElement, "Id");
                if (!string.IsNullOrEmpty(guidstring))
                    webfeatureId = new Guid(guidstring);
                // Element configuration for web custom template.
                XmlNode manifestSdEle = wsp.LoadFeatureElementManifest(manifestName, feature, "Elements.xml");
                // The double-slash query takes the first WebTemplate element anywhere in the
                // element manifest, using the package's namespace manager for the sln prefix.
                XmlNode webt = manifestSdEle.SelectSingleNode("//sln:WebTemplate", wsp.WSPNamespaceMgr);
                SetCustomWebTemplateConfiguration(wt, webfeatureId, webt);
                // Quick Launch definition.
                XmlDocument onetXmlDoc = wsp.LoadFeatureElementFile(manifestName, feature, "ONet.xml");
                // Quick Launch names are read once from the site definition's ONet.xml and shared
                // by every list template feature handled below.
                List<string> quickLaunchEnabledLists = GetQuickLaunchEnabledListsFromSiteManifest(onetXmlDoc.DocumentElement);
                // List configuration for web custom template.
                foreach (string listInstanceFeature in wsp.GetFeature(WSPElementType.ListTemplate))
                {
                    if (string.IsNullOrEmpty(listInstanceFeature))// true if no list at all.
                        continue;
                    // The feature file's parent directory becomes the root against which each
                    // list's CustomSchema path is resolved and checked.
                    string listInstanceFeaturePath = Directory.GetParent(listInstanceFeature).FullName;
                    XmlDocument listInstanceCoreDoc = wsp.LoadAsXmlDocument(listInstanceFeature);
                    XmlDocument listInsElementManifestDoc = wsp.LoadFeatureElementManifest(listInstanceFeature, listInstanceCoreDoc, "Elements.xml");
                    TemplateListConfiguration[] tlistArr = GetTemplateListsFromCustomWebTemplate(lcid, listInstanceFeaturePath, listInsElementManifestDoc, quickLaunchEnabledLists);
                    // Each list template feature's configurations are handed to wt in turn.
                    wt.SetListConfigurations(tlistArr);

                    // Content types and fields come from two separate element files of the same
                    // feature; a null content type document yields an empty list.
                    XmlDocument listInsElementManifestDocForCT = wsp.LoadFeatureElementManifest(listInstanceFeature, listInstanceCoreDoc, "ElementsContentType.xml");
                    var contentTypes = GetContentTypeFromXmlDocument(listInsElementManifestDocForCT);

                    XmlDocument fieldNodes = wsp.LoadFeatureElementManifest(listInstanceFeature, listInstanceCoreDoc, "ElementsFields.xml");

                    // Content types are only modelled when the fields file exists, since
                    // ModelObject looks up every FieldRef in the field dictionaries.
                    if (fieldNodes != null)
                    {
                        var fields = GetFields(fieldNodes);
                        var modelContenType = ModelObject(contentTypes, fields);
                        wt.ContentTypes = modelContenType;
                    }
                }

                // After the loop wt's ListTemplates is set to an empty collection, so list details
                // reach wt only through SetListConfigurations.
                wt.ListTemplates = new ListTemplateCollection(0);
            }
            finally
            {
                // Dispose runs on early return and on exceptions; anything Dispose throws is
                // discarded so it cannot replace the original error.
                try
                {
                    if (wsp != null)
                        wsp.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Turns each child of the document's first node into a dictionary of its attributes keyed
        /// by attribute name, plus a "SchemaXml" entry holding that element's outer XML. It relies
        /// on the first child node being the Elements root.
        /// </summary>
        private List<Dictionary<string, string>> GetFields(XmlDocument fieldNodes)
        {
            var newFields = fieldNodes.ChildNodes[0].ChildNodes;

            var fieldList = new List<Dictionary<string, string>>(newFields.Count);

            foreach (XmlNode extractedFieldNode in newFields)
            {
                // Attribute names are kept as written, so later lookups must use "ID" and "Name"
                // exactly.
                var newAttrValue = extractedFieldNode.Attributes.Cast<XmlAttribute>().ToDictionary(fieldAttr => fieldAttr.Name, fieldAttr => fieldAttr.Value);

                // Add throws ArgumentException if a field element already has an attribute called
                // SchemaXml.
                newAttrValue.Add("SchemaXml", extractedFieldNode.OuterXml);
                fieldList.Add(newAttrValue);
            }

            return fieldList;
        }
        /// <summary>
        /// Builds one ContentTypeCT per child of the first node, copying ID, Name, Group,
        /// Description and FeatureId, and filling Folder, FieldRefs and XmlDocument from matching
        /// child elements. Sealed, ReadOnly and Version are not set here. Content types with no
        /// Name or with Hidden true are left out.
        /// </summary>
        private List<ContentTypeCT> GetContentTypeFromXmlDocument(XmlDocument listInsElementManifestDocForCT)
        {
            if (listInsElementManifestDocForCT == null)
            {
                return new List<ContentTypeCT>(0);
            }

            var contentCollection = listInsElementManifestDocForCT.ChildNodes[0].ChildNodes; //content types list

            var newContentTypes = new List<ContentTypeCT>(contentCollection.Count);

            foreach (XmlNode contentElement in contentCollection)
            {
                var ctCt = new ContentTypeCT
                {
                    Id = GetNodeAttr(contentElement, "ID"),
                    Name = GetNodeAttr(contentElement, "Name"),
                    Group = GetNodeAttr(contentElement, "Group"),
                    Description = GetNodeAttr(contentElement, "Description"),
                    FeatureId = GetNodeAttr(contentElement, "FeatureId")
                };


                var hidden = XmlUtils.GetNodeAttrBool(contentElement, "Hidden", false);

                // The bitwise | evaluates both already computed values; either one skips the
                // element.
                if (string.IsNullOrEmpty(ctCt.Name) | hidden)
                    continue;
                foreach (var ele in contentElement.ChildNodes)
                {
                    // Each child is cast to XmlElement, so a comment or text child raises
                    // InvalidCastException; elements with other names are ignored.
                    if (((XmlElement)ele).Name.Equals("Folder"))
                    {
                        // A second Folder element would replace the first, since each call returns
                        // a new one-item list.
                        ctCt.Folder = GetContentTypeFolder(ele as XmlNode);
                    }
                    else if (((XmlElement)ele).Name.Equals("FieldRefs"))
                    {
                        ctCt.FieldRefs = GetContentTypeFieldRef(ele as XmlNode);
                    }
                    else if (((XmlElement)ele).Name.Equals("XmlDocuments"))
                    {
                        ctCt.XmlDocument = GetContentTypeXmlDocument(ele as XmlNode);
                    }
                }
                newContentTypes.Add(ctCt);
            }

            return newContentTypes;
        }

        /// <summary>
        /// One FieldRefCT per child, copying only ID and Name, which are the two keys ModelObject
        /// matches on.
        /// </summary>
        private List<FieldRefCT> GetContentTypeFieldRef(XmlNode fieldRefNodes)
        {
            var fieldRefList = new List<FieldRefCT>(fieldRefNodes.ChildNodes.Count);

            foreach (XmlNode fieldRef in fieldRefNodes.ChildNodes)
            {
                var fields = new FieldRefCT
                {
                    Id = GetNodeAttr(fieldRef, "ID"),
                    Name = GetNodeAttr(fieldRef, "Name")

                };
                fieldRefList.Add(fields);
            }
            return fieldRefList;
        }

        /// <summary>
        /// Returns a list holding exactly one folder built from the node's TargetName.
        /// </summary>
        private List<FolderCT> GetContentTypeFolder(XmlNode folderNode)
        {
            var folderList = new List<FolderCT>(1);
            var folder = new FolderCT
            {
                TargetName = GetNodeAttr(folderNode, "TargetName")
            };
            folderList.Add(folder);
            return folderList;
        }


        /// <summary>
        /// Keeps only the NamespaceURI of each child; inner content is dropped, so the rebuilt
        /// schema has empty XmlDocument elements.
        /// </summary>
        private List<XmlDocuments> GetContentTypeXmlDocument(XmlNode xmlDocumentNodes)
        {
            var xmlDocumentList = new List<XmlDocuments>(xmlDocumentNodes.ChildNodes.Count);

            foreach (XmlNode xmlDocument in xmlDocumentNodes.ChildNodes)
            {
                var xmlDocuments = new XmlDocuments
                {
                    NamespaceURI = GetNodeAttr(xmlDocument, "NamespaceURI")

                };
                xmlDocumentList.Add(xmlDocuments);
            }
            return xmlDocumentList;
        }

        /// <summary>
        /// Formats the opening ContentType tag for each parsed content type and passes it, with the
        /// shared field list, to CreateSPContentTypeDataFromManifestContentType, keeping input
        /// order.
        /// </summary>
        public static List<SPContentTypeData> ModelObject(List<ContentTypeCT> siteCTs, List<Dictionary<string, string>> fields)
        {
            var spContentTypeData = new List<SPContentTypeData>(siteCTs.Count);
            foreach (ContentTypeCT contentType in siteCTs)
            {
                // Null Sealed, ReadOnly or Version values format as empty strings, for example
                // Sealed="".
                string contentSchema = string.Format(@"<ContentType ID=""{0}"" Name=""{1}"" Group=""{2}"" Sealed=""{3}"" ReadOnly=""{4}"" Version=""{5}"">", contentType.Id
                    , contentType.Name
                    , contentType.Group
                    , contentType.Sealed
                    , contentType.ReadOnly
                    , contentType.Version);
                spContentTypeData.Add(CreateSPContentTypeDataFromManifestContentType(contentType, fields, contentSchema));
            }
            return spContentTypeData;
        }

        /// <summary>
        /// Copies the scalar properties, then assembles SchemaXml as the given opening tag, Folder
        /// elements, a Fields block with the schema of each resolved FieldRef, and an XmlDocuments
        /// block, and finally derives ParentContentTypeId from Id. Folder and FieldRefs are
        /// enumerated without null checks, so both must be set, and Id must not be null.
        /// </summary>
        public static SPContentTypeData CreateSPContentTypeDataFromManifestContentType(ContentTypeCT contentType, List<Dictionary<string, string>> fields, string contentSchema)
        {
            // ReadOnly, Sealed and Version are parsed only when non-null; bool.Parse accepts
            // "TRUE" in any case but throws FormatException on "1".
            SPContentTypeData contentTypeData = new SPContentTypeData
            {
                Description = contentType.Description ?? string.Empty,
                Group = contentType.Group,
                Id = contentType.Id,
                Name = contentType.Name,
                ReadOnly = contentType.ReadOnly != null && bool.Parse(contentType.ReadOnly),
                Sealed = contentType.Sealed != null && bool.Parse(contentType.Sealed),
                Version = contentType.Version != null ? int.Parse(contentType.Version) : 0
            };

            var spFolderSchema = new StringBuilder();
            var xmlDocSchema = new StringBuilder();
            var field = new Dictionary<string, string>();
            var sb = new StringBuilder();

            foreach (FolderCT folder in contentType.Folder)
            {
                spFolderSchema.Append(@"<Folder TargetName=""" + folder.TargetName + @""" />");
            }
            // The XmlDocuments wrapper is written only when the list is non-null; an empty list
            // still gives an empty wrapper.
            if (contentType.XmlDocument != null)
            {
                xmlDocSchema.Append("<XmlDocuments>");
                foreach (XmlDocuments xmlDoc in contentType.XmlDocument)
                {
                    xmlDocSchema.Append(@"<XmlDocument NamespaceURI=""" + xmlDoc.NamespaceURI + @""" ></XmlDocument>");
                }
                xmlDocSchema.Append("</XmlDocuments>");
            }
            sb.Append(contentSchema);
            sb.Append(spFolderSchema);
            sb.Append("<Fields>");

            // For each FieldRef the first field dictionary whose ID or Name matches wins; a
            // FieldRef named Title matches a field named Title even when the IDs differ. FieldRefs
            // with no match are left out of both Fields and the schema.
            foreach (var fieldRef in contentType.FieldRefs)
            {
                field = new Dictionary<string, string>();
                for (var i = 0; i < fields.Count; i++)
                {
                    var filedsList = fields[i];
                    // The indexer throws KeyNotFoundException when a field lacks an ID or Name
                    // attribute; Equals is ordinal, so GUIDs must match in case and brace form.
                    if (filedsList["ID"].Equals(fieldRef.Id) || filedsList["Name"].Equals(fieldRef.Name))
                    {
                        field = filedsList;
                        break;
                    }
                }
                // The fresh empty dictionary from the top of the loop marks "no match".
                if (field.Count > 0)
                {
                    contentTypeData.Fields.Add(CreateSPFieldDataFromDictionaryField(field));
                    // The field's own XML is copied verbatim, so the Fields block holds full Field
                    // definitions rather than FieldRef elements.
                    sb.Append(field["SchemaXml"]);
                }
            }
            sb.Append("</Fields>");
            sb.Append(xmlDocSchema);
            sb.Append("</ContentType>");
            contentTypeData.SchemaXml = sb.ToString();
            // The id is cut at the "00" separator before a trailing GUID, or else at the last "00",
            // and any zeros just before it are trimmed too. For example, 0x0101009AB gives 0x0101,
            // and 0x012000<GUID> gives 0x012, which is then corrected back to 0x0120.
            var iDekLastCharPos = contentTypeData.Id.Length >= 34 && contentTypeData.Id.Substring(contentTypeData.Id.Length - 34, 2) == "00" ? contentTypeData.Id.Length - 34 : contentTypeData.Id.LastIndexOf("00"); // this is the minimum direct parent content type
            // A parent id is derived only when none is set and a cut position greater than zero
            // was found.
            if (contentTypeData.ParentContentTypeId == null && iDekLastCharPos > 0)
            {
                int iLastch = iDekLastCharPos;
                // The loop stops at the first non-zero character to the left; with an id starting
                // "0x" it cannot pass the "x", so the substring start stays at or above zero.
                for (; contentTypeData.Id.Substring((iLastch - 1), 1).Equals(@"0"); iLastch--) { }
                contentTypeData.ParentContentTypeId = contentTypeData.Id.Substring(0, iLastch);
                if (contentTypeData.ParentContentTypeId == "0x012")
                    contentTypeData.ParentContentTypeId = "0x0120";
            }

            return contentTypeData;


        }

        /// <summary>
        /// Maps a field attribute dictionary onto SPFieldData. Missing string attributes become
        /// String.Empty and missing or empty boolean attributes become false; present values go
        /// through bool.Parse, int.Parse or the Guid constructor, which throw FormatException on
        /// bad text. FilterableNoRecurrence, ID and Version test only for null, so an empty value
        /// reaches the parser and throws. The "Name" attribute fills InternalName, and "SchemaXml"
        /// is the entry added by GetFields.
        /// </summary>
        public static SPFieldData CreateSPFieldDataFromDictionaryField(Dictionary<string, string> field)
        {
            var fd = new SPFieldData
            {
                AggregationFunction = field.TryGetValue("AggregationFunction", out var aggregationFunction) ? aggregationFunction : String.Empty,
                AllowDeletion = field.TryGetValue("AllowDeletion", out var allowDeletion) && !string.IsNullOrEmpty(allowDeletion) ? bool.Parse(allowDeletion) : false,
                AuthoringInfo = field.TryGetValue("AuthoringInfo", out var authoringInfo) ? authoringInfo : String.Empty,
                CanToggleHidden = field.TryGetValue("CanToggleHidden", out var canToggleHidden) && !string.IsNullOrEmpty(canToggleHidden) ? bool.Parse(canToggleHidden) : false,
                DefaultFormula = field.TryGetValue("DefaultFormula", out var defaultFormula) ? defaultFormula : String.Empty,
                DefaultValue = field.TryGetValue("DefaultValue", out var defaultValue) ? defaultValue : String.Empty,
                Description = field.TryGetValue("Description", out var description) ? description : String.Empty,
                Direction = field.TryGetValue("Direction", out var direction) ? direction : String.Empty,
                DisplaySize = field.TryGetValue("DisplaySize", out var displaySize) ? displaySize : String.Empty,
                FieldValueType = field.TryGetValue("FieldValueType", out var fieldValueType) ? fieldValueType : String.Empty,
                Filterable = field.TryGetValue("Filterable", out var filterable) && !string.IsNullOrEmpty(filterable) ? bool.Parse(filterable) : false,
                FilterableNoRecurrence = field.TryGetValue("FilterableNoRecurrence", out var filterableNoRecurrence) && filterableNoRecurrence != null ? bool.Parse(filterableNoRecurrence) : false,
                FromBaseType = field.TryGetValue("FromBaseType", out var fromBaseType) && !string.IsNullOrEmpty(fromBaseType) ? bool.Parse(fromBaseType) : false,
                Group = field.TryGetValue("Group", out var group) ? group : String.Empty,
                Hidden = field.TryGetValue("Hidden", out var hidden) && !string.IsNullOrEmpty(hidden) ? bool.Parse(hidden) : false,
                Id = field.TryGetValue("ID", out var id) & id != null ? new Guid(id) : new Guid(),
                IMEMode = field.TryGetValue("IMEMode", out var iMEMode) ? iMEMode : String.Empty,
                Indexed = field.TryGetValue("Indexed", out var indexed) && !string.IsNullOrEmpty(indexed) ? bool.Parse(indexed) : false,
                InternalName = field.TryGetValue("Name", out var name) ? name : String.Empty,
                JumpToField = field.TryGetValue("JumpToField", out var jumpToField) ? jumpToField : String.Empty,
                NoCrawl = field.TryGetValue("NoCrawl", out var noCrawl) && !string.IsNullOrEmpty(noCrawl) ? bool.Parse(noCrawl) : false,
                PIAttribute = field.TryGetValue("PIAttribute", out var PIAttribute) ? PIAttribute : String.Empty,
                PITarget = field.TryGetValue("PITarget", out var PITarget) ? PITarget : String.Empty,
                PreviewValueTyped = field.TryGetValue("PreviewValueTyped", out var previewValueTyped) ? previewValueTyped : String.Empty,
                PrimaryPIAttribute = field.TryGetValue("PrimaryPIAttribute", out var primaryPIAttribute) ? primaryPIAttribute : String.Empty,
                PrimaryPITarget = field.TryGetValue("PrimaryPITarget", out var primaryPITarget) ? primaryPITarget : String.Empty,
                PushChangesToLists = field.TryGetValue("PushChangesToLists", out var pushChangesToLists) && !string.IsNullOrEmpty(pushChangesToLists) ? bool.Parse(pushChangesToLists) : false,
                ReadOnlyField = field.TryGetValue("ReadOnlyField", out var readOnlyField) && !string.IsNullOrEmpty(readOnlyField) ? bool.Parse(readOnlyField) : false,
                RelatedField = field.TryGetValue("RelatedField", out var relatedField) ? relatedField : String.Empty,
                Reorderable = field.TryGetValue("Reorderable", out var reorderable) && !string.IsNullOrEmpty(reorderable) ? bool.Parse(reorderable) : false,
                Required = field.TryGetValue("Required", out var required) && !string.IsNullOrEmpty(required) ? bool.Parse(required) : false,
                SchemaXml = field.TryGetValue("SchemaXml", out var schemaXml) ? schemaXml : String.Empty,
                Scope = field.TryGetValue("Scope", out var scope) ? scope : String.Empty,
                Sealed = field.TryGetValue("Sealed", out var sealed_) && !string.IsNullOrEmpty(sealed_) ? bool.Parse(sealed_) : false,
                ShowInVersionHistory = field.TryGetValue("ShowInVersionHistory", out var showInVersionHistory) && !string.IsNullOrEmpty(showInVersionHistory) ? bool.Parse(showInVersionHistory) : false,
                Sortable = field.TryGetValue("Sortable", out var sortable) && !string.IsNullOrEmpty(sortable) ? bool.Parse(sortable) : false,
                SourceId = field.TryGetValue("SourceId", out var sourceId) ? sourceId : String.Empty,
                StaticName = field.TryGetValue("StaticName", out var staticName) ? staticName : String.Empty,
                Title = field.TryGetValue("Title", out var title) ? title : String.Empty,
                TranslationXml = field.TryGetValue("TranslationXml", out var translationXml) ? translationXml : String.Empty,
                Type = field.TryGetValue("Type", out var type) ? type : String.Empty,
                TypeAsString = field.TryGetValue("TypeAsString", out var typeAsString) ? typeAsString : String.Empty,
                TypeDisplayName = field.TryGetValue("TypeDisplayName", out var typeDisplayName) ? typeDisplayName : String.Empty,
                TypeShortDescription = field.TryGetValue("TypeShortDescription", out var typeShortDescription) ? typeShortDescription : String.Empty,
                UsedInWebContentTypes = field.TryGetValue("UsedInWebContentTypes", out var usedInWebContentTypes) && !string.IsNullOrEmpty(usedInWebContentTypes) ? bool.Parse(usedInWebContentTypes) : false,
                Version = field.TryGetValue("Version", out var version) & version != null ? int.Parse(version) : 0,
                XPath = field.TryGetValue("XPath", out var xPath) ? xPath : String.Empty
            };

            return fd;
        }
     


        /// <summary>
        /// Runs every child of the manifest root through GetCustomWebListTemplate as a template
        /// list and keeps the non-null results. Hidden, typeless or failing nodes return null and
        /// are dropped, so the array can be shorter than the node count or empty.
        /// </summary>
        private TemplateListConfiguration[] GetTemplateListsFromCustomWebTemplate(uint lcid, string listInstanceFeaturePath, XmlDocument listInsElementManifestDoc, List<string> quickLaunchEnabledLists)
        {
            XmlNodeList listExtractElements = listInsElementManifestDoc.ChildNodes[0].ChildNodes;
            List<TemplateListConfiguration> list = new List<TemplateListConfiguration>(listExtractElements.Count);

            foreach (XmlNode node in listExtractElements)
            {
                ListTemplate tlist = GetCustomWebListTemplate(listInstanceFeaturePath, node, lcid, quickLaunchEnabledLists, true);
                if (tlist != null)
                    list.Add(tlist as TemplateListConfiguration);
            }
            return list.ToArray();
        }

        /// <summary>
        /// Builds a ListTemplate from one list node and its CustomSchema file. Returns null for
        /// hidden nodes or nodes without TemplateType; any exception, such as a missing schema file
        /// or a non-numeric TemplateType, is logged and also gives null.
        /// </summary>
        public ListTemplate GetCustomWebListTemplate(string listInstanceFeaturePath, XmlNode node, uint lcid, List<string> quickLaunchEnabledLists, bool isTemplateList)
        {
            string titleText = XmlUtils.GetNodeAttrStr(node, "Title");
            try
            {
                bool isHidden = XmlUtils.GetNodeAttrBool(node, "Hidden", false);
                string templateType = XmlUtils.GetNodeAttrStr(node, "TemplateType");
                

                // Both operands of the bitwise | are evaluated; either one drops the node.
                if (string.IsNullOrEmpty(templateType) | isHidden)
                    return null;

                string featureId = XmlUtils.GetNodeAttrStr(node, "FeatureId");
                string url = XmlUtils.GetNodeAttrStr(node, "Url");
                bool rootWebOnly = XmlUtils.GetNodeAttrBool(node, "RootWebOnly", false);
                bool versioningEnabled = XmlUtils.GetNodeAttrBool(node, "VersioningEnabled", false);
                string customSchema = XmlUtils.GetNodeAttrStr(node, "CustomSchema");

                // The root is made absolute and ends in a separator, so that a folder named "List"
                // cannot prefix-match a sibling such as "ListOther" in the check below.
                string featureRoot = Path.GetFullPath(listInstanceFeaturePath);
                if (!featureRoot.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    featureRoot += Path.DirectorySeparatorChar;
                // GetFullPath resolves ".." segments, and a rooted CustomSchema replaces the root
                // in Combine, so the prefix check covers both cases; a null CustomSchema throws
                // here and is caught below.
                string schemaPath = Path.GetFullPath(Path.Combine(featureRoot, customSchema));
                // The comparison ignores case; a schema path outside the feature folder throws,
                // which the catch turns into a logged warning and a null result.
                if (!schemaPath.StartsWith(featureRoot, StringComparison.OrdinalIgnoreCase))
                    throw new SPS2003HandlerException("Custom schema '{0}' is outside of the feature folder", customSchema);
                XmlDocument schema = new XmlDocument();
                schema.Load(schemaPath);
                // BaseType is -1 when absent and is consulted only when the list has no valid
                // FeatureId.
                int baseType = ResourceReader.GetNodeAttrInt(schema.DocumentElement, "BaseType", -1);

                ListTemplate lt = GetTemplateListFromXml(lcid, templateType, schema.DocumentElement, quickLaunchEnabledLists, isTemplateList);
                if (lt != null)
                {
                    // Title comes from the schema first and falls back to the node's Title
                    // attribute.
                    if (string.IsNullOrEmpty(lt.Title))
                        lt.Title = titleText;
                    // The prefix is removed from Title, and the same stripped value is written to
                    // DisplayName; in Url every occurrence is removed, not just a leading one.
                    if (lt.Title.StartsWith("TzDeployer_"))
                        lt.DisplayName = lt.Title = lt.Title.Replace("TzDeployer_", "");

                    if (lt.Url.Contains("TzDeployer_"))
                        lt.Url = lt.Url.Replace("TzDeployer_", "");

                    // An empty Url from the schema falls back to the node's Url attribute.
                    if (string.IsNullOrEmpty(lt.Url))
                        lt.Url = url;

                    lt.RootWebOnly = rootWebOnly;
                    lt.VersioningEnabled = versioningEnabled;
                    // A FeatureId that fails IsGuid leaves Guid.Empty, which routes the folder
                    // decision to the base type rules instead of the feature lookup.
                    Guid ftId = Talnelio.Common.Utils.IsGuid(featureId) ? new Guid(featureId) : Guid.Empty;
                    lt.FeatureId = ftId;

                    // int.Parse throws on a non-numeric TemplateType, and the catch then drops
                    // this list.
                    lt.ServerTemplateCanCreateFolders = DoesListTemplateAllowFolderCreation(ftId, baseType, int.Parse(templateType), lcid);
                }
                return lt;
            }
            catch (Exception exp)
            {
                // The exception follows the two format arguments for the title and feature path.
                WriteLogERWarning("Failed reading list template '{0}' configuration from feature '{1}'" , titleText, listInstanceFeaturePath, exp);
                return null;
            }
        }

        // This is based on the following table: http://msdn.microsoft.com/en-us/library/ms479401.aspx#dplc_thelistcreationalgorithm_1
        protected virtual bool DoesListTemplateAllowFolderCreation(Guid featureId, int baseType, int templateType, uint lcid)
        {
            // With a known feature, the answer comes only from that feature's list template of the
            // same type, and is false when the feature has no such template; baseType is then
            // ignored.
            if (featureId != Guid.Empty)
            {
                var f = FeatureManager.GetFeature(lcid, featureId);
                ListTemplate lt;
                return (f.FeatureListTemplateHash != null && f.FeatureListTemplateHash.TryGetValue(templateType, out lt) && lt.ServerTemplateCanCreateFolders);
            }

            // Without a feature, document libraries allow folders except web page libraries,
            // discussion boards and surveys never do, and other base types allow them unless the
            // type is excluded below.
            if (baseType == (int)SPBaseType.DocumentLibrary)
            {
                return !(templateType == (int)SPListTemplateType.WebPageLibrary);
            }
            else if (baseType == (int)SPBaseType.DiscussionBoard || baseType == (int)SPBaseType.Survey)
            {
                return false;
            }
            else
            {
                // StatusList returns false just as the switch cases do.
                if (templateType == (int)SPListTemplateType.StatusList)
                    return false;

                // The template type alone decides here; for example a Survey template type returns
                // false even when its base type was neither Survey nor DiscussionBoard.
                switch (templateType)
                {
                    case (int)SPListTemplateType.WebTemplateCatalog:
                    case (int)SPListTemplateType.WebPartCatalog:
                    case (int)SPListTemplateType.ListTemplateCatalog:
                    case (int)SPListTemplateType.UserInformation:
                    case (int)SPListTemplateType.WebPageLibrary:
                    case (int)SPListTemplateType.Survey:
                        return false;
                }
                return true;
            }
        }


        /// <summary>
        /// Copies WebTemplate attributes onto wt: BaseTemplateID becomes ID, the feature id is
        /// stored as text, and Name and BaseTemplateName get "#" plus the configuration id
        /// appended. For example Name "Proj" with BaseConfigurationID 0 gives "Proj#0"; a missing
        /// configuration id reads as -1 and gives "Proj#-1".
        /// </summary>
        private static void SetCustomWebTemplateConfiguration(SPWebTemplate wt, Guid webFeatureId, XmlNode webTemplateNode)
        {
            int templateID = XmlUtils.GetNodeAttrInt(webTemplateNode, "BaseTemplateID", -1);
            string templateName = XmlUtils.GetNodeAttrStr(webTemplateNode, "BaseTemplateName");
            int configID = XmlUtils.GetNodeAttrInt(webTemplateNode, "BaseConfigurationID", -1);
            string name = XmlUtils.GetNodeAttrStr(webTemplateNode, "Name");
            string title = XmlUtils.GetNodeAttrStr(webTemplateNode, "Title");

            wt.Title = title;
            wt.ID = templateID;
            wt.WebTemplateFeatureId = webFeatureId.ToString();
            wt.Name = string.Format("{0}#{1}", name, configID);
            wt.BaseTemplateName = string.Format("{0}#{1}", templateName, configID);
        }

        /// <summary>
        /// Fills an SPCustomWebTemplate from the WebTemplate node and throws
        /// SPS2003HandlerException when wt is any other type. It also copies locale, portal and
        /// time zone, and stores the feature id as a Guid and as text; missing integer attributes
        /// become -1. Name is not taken from the node: name is used only for the rename below.
        /// </summary>
        protected void SetWebTemplateInformation(SPWebTemplate wt, Guid webFeatureId, XmlNode webTemplateNode, bool isCustom)
        {
            int templateID = XmlUtils.GetNodeAttrInt(webTemplateNode, "BaseTemplateID", -1);
            string templateName = XmlUtils.GetNodeAttrStr(webTemplateNode, "BaseTemplateName");
            int configID = XmlUtils.GetNodeAttrInt(webTemplateNode, "BaseConfigurationID", -1);
            int locale = XmlUtils.GetNodeAttrInt(webTemplateNode, "Locale", -1);
            string name = XmlUtils.GetNodeAttrStr(webTemplateNode, "Name");
            string portalName = XmlUtils.GetNodeAttrStr(webTemplateNode, "PortalName");
            string portalUrl = XmlUtils.GetNodeAttrStr(webTemplateNode, "PortalUrl");
            int timezone = XmlUtils.GetNodeAttrInt(webTemplateNode, "TimeZone", -1);

            SPCustomWebTemplate ct = wt as SPCustomWebTemplate;
            if (ct == null)
                throw new SPS2003HandlerException("SPCustomWebTemplate was expected");

            ct.BaseTemplateID = templateID;
            ct.BaseTemplateName = templateName;
            ct.ConfigurationId = configID;
            ct.Locale = locale;

            ct.ID = templateID;
            ct.PortalName = portalName;
            ct.PortalUrl = portalUrl;
            ct.TimeZoneID = timezone;
            ct.FeatureID = webFeatureId;
            ct.WebTemplateFeatureId = webFeatureId.ToString();

            // Only SharePoint 2013 online or remote targets get the rename; on other types the
            // existing Name is kept.
            if ((_manager.SPType == SharePointType.SPS2013Online) || (_manager.SPType == SharePointType.SPS2013Remote))
            {
                
                // A Name found in Constants.defaultSP13TemplateName is left unchanged.
                if (!Constants.defaultSP13TemplateName.Contains(ct.Name))
                {
                    if (isCustom)
                    {

                        // The "B" format writes the feature GUID in braces, so the new name has
                        // the form "{guid}#name" using the node's Name attribute.
                        ct.Name = string.Format("{0}#{1}", webFeatureId.ToString("B"), name);
                    }
                    
                }
            }
        }
        
        /// <summary>
        /// Lists the custom web templates of site. It finds the gallery list whose ServerTemplate
        /// is 121, reads its items, and for each entry in wtemps whose Title plus ".wsp" names a
        /// gallery file, builds an SPWebTemplate from that package with lcid. Failures for one
        /// template are logged and that template is skipped; other failures inside the try return
        /// an empty collection.
        /// </summary>
        public override SPWebTemplateCollection GetSiteTemplatesLists(IEnumerable<SPWebServicesHelper.SPS2003SitesWs.Template> wtemps, Site site, uint lcid)
        {
            string url = site.Url;
            SPWebTemplateCollection templates = new SPWebTemplateCollection();

            var doc = new XmlDocument();
            XmlNode viewFields = doc.CreateElement("ViewFields");
            // Only these two fields are requested, matching the two row attributes read below.
            viewFields.InnerXml = @"<FieldRef Name='EncodedAbsUrl' /> " + @"<FieldRef Name='LinkFilename' />";

            try
            {
                XmlNode list = _manager.GetListCollection(site).SelectSingleNode("//*[@ServerTemplate='121']");

                // A site without such a list has no custom templates, so an empty collection is
                // returned.
                if (list == null)
                    return new SPWebTemplateCollection(0); 
                
                XmlNode retVal = _manager.GetListItems(site, list.Attributes["ID"].Value, null, null, viewFields, null, null, null);

                XmlNodeList nodes;
                // Result XML containing a namespace declaration is queried with rs and z prefixes,
                // otherwise with unprefixed names; both use XmlNamespaceContants.RowSet.
                if (retVal.OuterXml.IndexOf("xmlns") != -1)
                    nodes = retVal.SelectNodes("rs:data/z:row", XmlNamespaceContants.RowSet);
                else
                    nodes = retVal.SelectNodes("data/row", XmlNamespaceContants.RowSet);

                // Rows are keyed by file name; ToDictionary throws on two rows with the same name
                // or a row without that attribute, and the outer catch then returns an empty
                // collection.
                Dictionary<string, XmlNode> hashObj = nodes.Cast<XmlNode>().ToDictionary(temp => temp.Attributes["ows_LinkFilename"].Value);

                foreach (var wtemp in wtemps)
                {
                    XmlNode mNode = null;
                    try
                    {
                        // Keys compare case-sensitively, so a template titled "Proj" matches only
                        // "Proj.wsp"; unmatched templates are skipped without logging.
                        if (!hashObj.TryGetValue(string.Format("{0}.{1}", wtemp.Title, "wsp"), out mNode))
                        {
                            continue;
                        }
                        // wtemp.Name becomes template.Name, which
                        // SetSiteCustomTemplateListTemplateAndConfig uses only in its
                        // missing-feature warning.
                        SPWebTemplate template = new SPWebTemplate(wtemp.Name, wtemp.ID, wtemp.Title, wtemp.ImageUrl, wtemp.IsHidden, wtemp.IsUnique, wtemp.IsCustom);

                        string fileUrl = mNode.Attributes["ows_EncodedAbsUrl"].Value;
                        // A URL starting with "http" is downloaded to a temp file by
                        // SetSiteCustomTemplateListTemplateAndConfig before the package is opened.
                        SetSiteCustomTemplateListTemplateAndConfig(template, template.Name, fileUrl, lcid);
                        // A template is added only after its configuration succeeded; a template
                        // whose setup throws is left out.
                        templates.Add(template);
                    }
                    catch (Exception exp)
                    {
                        // mNode is declared outside the try so the log can include the matched
                        // row's XML, or "<NULL>" when no row was matched.
                        LogWriteLine("Could not create template.\r\n Site: '{0}', OuterXml '{1}'", url, (mNode == null ? "<NULL>" : mNode.OuterXml), exp);
                    }
                }
                return templates;
            }
            catch (Exception exp)
            {
                // this is not critical - so it should not throw an exception.
                LogWriteLine("Failed getting site template list", exp);
                return new SPWebTemplateCollection(0);
            }
        }
    }
}
