/*
 * Builds SharePoint web template and list template descriptions for a remote or online farm from
 * files on local disk, and answers site-level template queries through remote calls.
 * ReadGlobalTemplatesFromDisc reads the custom template XML, picks one Templates group by
 * SharePoint type and, for each usable entry, passes its WSP solution to
 * SetSiteCustomTemplateListTemplateAndConfig. That method combines list templates from the base
 * site template's ONET.xml with those declared in the solution's list template feature, and stores
 * the result on the web template. GetTemplateListFromXml turns one list element into a
 * ListTemplate by merging its fields over BaseTypePropertySetsOfGlobalTemplate, which
 * HandleBaseTypePropertySets fills once from the global ONET.XML. Feature data is shared through
 * the inherited FeatureManager, BASE.XML documents are cached per language, and site queries go
 * through the injected API handler, the contents manager's remote service or the sites web
 * service.
 */
namespace Talnelio.Common.SP2013OnlineHandler
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using Talnelio.Common;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler;
    using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;
    using Talnelio.SP2013Online.Utils;
    using SPS2007SitesWs = Talnelio.Common.SPWebServicesHelper.SPS2007SitesWs;
    using Constants = Talnelio.Common.SPS2003Handler.Constants;
#pragma warning disable 0612
    /// <summary>
    /// Remote variant of the SP2010 template manager: template and list data come from local XML
    /// and WSP files under the configured template path, and site-specific data comes from remote
    /// calls.
    /// </summary>
    public class SPRemoteTemplateManager : SPS2010TemplateManager
    {
        /// <summary>
        /// Used for activated feature GUIDs and site custom web templates, and set once in the
        /// constructor.
        /// </summary>
        private ApiHandlerBase SharePointApiHandler;

        /// <summary>
        /// The base constructor receives the contents manager, which supplies the custom template
        /// XML path, the SharePoint type and the network configuration used throughout this class.
        /// </summary>
        public SPRemoteTemplateManager(SPSContentsManagerBase manager, ApiHandlerBase sharePointApiHandler)
            : base(manager)
        {
            LogWriteLine("Initiated SPSOnlineTemplateManager");
            this.SharePointApiHandler = sharePointApiHandler;
        }
        
         
        #region Templates
        // Custom global templates are not supported
        protected override SPWebTemplateCollection GetCustomGlobalTemplates(uint lcid)
        {
            return new SPWebTemplateCollection(0);
        }

        /// <summary>
        /// Returns an empty collection, as GetCustomGlobalTemplates does, so neither of these
        /// sources contributes templates here.
        /// </summary>
        protected override SPWebTemplateCollection GetCustomGlobalTemplatesFromCustomXml(uint lcid)
        {
            return new SPWebTemplateCollection(0);
        }

        /// <summary>
        /// Produces the global web templates for one language from the custom template XML. Entries
        /// with a missing id or with rootWebOnly set are skipped. An entry whose solution fails to
        /// load is logged and dropped, and a missing XML file gives an empty collection.
        /// </summary>
        protected override SPWebTemplateCollection ReadGlobalTemplatesFromDisc(uint lcid)
        {

            // Base type property sets are loaded before any template is read, because list
            // templates built further down merge their fields over these sets.
            HandleBaseTypePropertySets(lcid);
            // A failure while reading features is only logged; templates are still read, and
            // feature lookups during list processing may then find nothing for this language.
            try
            {
                // Clearing first keeps a second read for the same language from adding to features
                // left over from an earlier read.
                this.FeatureManager.Clear(lcid);
                this.FeatureManager.ReadFeatures(lcid);
            }
            catch (Exception ex)
            {
                WriteLogERError("Failed to read features for language '{0}'", lcid, ex);
            }

            SPWebTemplateCollection webtemplates = new SPWebTemplateCollection();
            // A missing file is logged and an empty collection is returned rather than an
            // exception.
            if (!File.Exists(this._manager._customTemplateXml))
            {
                WriteLogER("Could not find CustomTemplateXml file at path '{0}'", this._manager._customTemplateXml);
                return webtemplates;
            }

            XmlDocument doc = new XmlDocument();
            doc.Load(this._manager._customTemplateXml);

            // The second Templates node serves SP2010 Admin and SP2010 Online, and the first
            // serves every other SharePoint type; HandleBaseTypePropertySets and
            // GetBaseTemplateXml use the same choice.
            XmlNodeList templatesList = doc.DocumentElement.SelectNodes("/CustomTemlate/Templates");
            string GlobalTemplatePath;
            XmlNodeList templateNodes;
            // (3) For SP2010 Admin, SP2010 Online
            // For SPS2003, and SP2007 only
            if (_manager.SPType == SharePointType.SP2010Admin || _manager.SPType == SharePointType.SP2010Online)
            {
                GlobalTemplatePath = XmlUtils.GetNodeAttrStr(templatesList.Item(1), "path");
                // The lcid attribute is matched as a substring with a leading comma: for lcid 1031
                // the test looks for ",1031", so an attribute of ",1033,1031" matches.
                templateNodes = templatesList.Item(1).SelectNodes("Template[contains(@lcid,'," + lcid + "')]");
            }
            else
            {
                GlobalTemplatePath = XmlUtils.GetNodeAttrStr(templatesList.Item(0), "path");
                templateNodes = templatesList.Item(0).SelectNodes("Template[contains(@lcid,'," + lcid + "')]");
            }

            // A relative template path is resolved against the executable's folder.
            if (!Path.IsPathRooted(GlobalTemplatePath))
            {
                GlobalTemplatePath = Path.Combine(Utils.GetExeFilePath(), GlobalTemplatePath);
            }

            foreach (XmlNode templateNode in templateNodes)
            {
                string templateName = XmlUtils.GetNodeAttrStr(templateNode, "name");
                string templateDescription = XmlUtils.GetNodeAttrStr(templateNode, "description");
                string templateTitle = XmlUtils.GetNodeAttrStr(templateNode, "title");
                // A missing id falls back to -1, and such entries are logged and skipped below.
                int templateId = XmlUtils.GetNodeAttrInt(templateNode, "id", -1);
                bool rootWebOnly = XmlUtils.GetNodeAttrBool(templateNode, "rootWebOnly", false);
                if (templateId == -1)
                {
                    WriteLogER("Invalid web templte id '{0}' for template '{1}' in CustomTemplateXml file '{2}'",
                               templateId, templateName, this._manager._customTemplateXml);
                    continue;
                }

                if (rootWebOnly)
                {
                    LogWriteLine("Ignoring template '{0}' with RootWebOnly as true", templateName);
                    continue;
                }

                

                // Path.Combine returns the entry's path unchanged when it is rooted; otherwise the
                // path is taken as relative to the global template folder.
                string solutionPath = XmlUtils.GetNodeAttrStr(templateNode, "path");
                solutionPath = Path.Combine(GlobalTemplatePath, solutionPath);
                // Only name, description, title and id come from the XML entry. The base template
                // name and the list data are filled in while the solution is read.
                SPCustomWebTemplate webTemplate = new SPCustomWebTemplate()
                {
                    Name = templateName,
                    Description = templateDescription,
                    Title = templateTitle,
                    ID = templateId,
                };
                

                try
                {
                    // For an http or https path this call returns without reading anything, so the
                    // template is still added but has only the XML entry's values.
                    SetSiteCustomTemplateListTemplateAndConfig(webTemplate, templateName, solutionPath, lcid);
                    // The group site template gets its fixed ID only after the solution is read,
                    // so it overrides the id from the XML entry.
                    if (webTemplate.Name == Constants.GroupSiteTemplate)
                    {
                        webTemplate.ID = Constants.GroupSiteTemplateID;
                    }
                    webtemplates.Add(webTemplate);
                }
                catch (Exception ex)
                {
                    // An entry that throws while its solution is read is logged and left out of
                    // the result.
                    WriteLogER("Failed to read the web template '{0}' from the solution file '{1}'", templateName, solutionPath, ex);
                    continue;
                }
            }
            return webtemplates;
        }

        /// <summary>
        /// Opens the WSP at url and, for each site definition feature, applies the feature's
        /// WebTemplate element to wt. It then builds wt's list templates and list configurations
        /// from two sources: the base site template's ONET.xml on the server extension path, read
        /// first, and the solution's first list template feature. When there are several site
        /// definition features, each pass that reaches the list feature step replaces wt's lists,
        /// so the last such pass wins.
        /// </summary>
        protected override void SetSiteCustomTemplateListTemplateAndConfig(SPWebTemplate wt, string templateName, string url, uint lcid)
        {
            // Remote URLs are skipped and wt keeps whatever it already holds.
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                LogWriteLine("Skipping the Web Template '{0}' ( '{1}' from url '{2}').", wt.Title, wt.Name, url);

                return;
            }
            WriteLogER("Processing Web Template '{0}' ( '{1}' )", wt.Title, wt.Name);
            LogWriteLine("Processing Web Template '{0}' ( '{1}' from file '{2}')", wt.Title, wt.Name, url);

            WSPPackage wspPackage = null;
            try
            {
                // The package is disposed in the finally block whether processing succeeds or
                // throws.
                wspPackage = new WSPPackage(url);
                foreach (string path in wspPackage.GetFeature(WSPElementType.SiteDefinition))
                {
                    // An empty feature path throws. The caller catches this and leaves the
                    // template out.
                    if (string.IsNullOrEmpty(path))
                    {
                        throw new Exception(string.Format("Site definition feature not found in the custom template '{0}'", url));
                    }
                    XmlDocument siteFeatureManifest = wspPackage.LoadAsXmlDocument(path);
                    // The site definition feature id stays Guid.Empty when the manifest's Id
                    // attribute is not a GUID.
                    Guid siteDefFeatureId = Guid.Empty;
                    string featureId = XmlUtils.GetNodeAttrStr(siteFeatureManifest.DocumentElement, "Id");
                    if (Utils.IsGuid(featureId))
                    {
                        siteDefFeatureId = new Guid(featureId);
                    }

                    // WebTemplate is defined in Site Definition's Elements.xml
                    XmlNode webTemplateXmlNode = wspPackage.LoadFeatureElementManifest(path, siteFeatureManifest, "Elements.xml").SelectSingleNode("//sln:WebTemplate", wspPackage.WSPNamespaceMgr);

                    XmlDocument onet = wspPackage.LoadFeatureElementFile(path, siteFeatureManifest, "ONet.xml");

                    // This call also sets the base template name that is read below to locate the
                    // base site template folder on disk.
                    base.SetWebTemplateInformation(wt, siteDefFeatureId, webTemplateXmlNode, wspPackage.IsCustomSiteTemplate(siteFeatureManifest));

                    // Lists named in ONet.xml as quick launch lists are passed to every custom
                    // list template built below, so those templates get quick launch enabled.
                    List<string> quickLaunchEnabledLists = GetQuickLaunchEnabledListsFromSiteManifest(onet.DocumentElement);

                    // Holds the final list templates, keyed by server template number. Later
                    // writes for the same number replace earlier ones unless a ContainsKey check
                    // guards them.
                    Dictionary<int, ListTemplate> templateListsByServerTemplateID = new Dictionary<int, ListTemplate>();
                    // Holds the list configurations, keyed by server template and title joined
                    // with an underscore; for example, 101 and "Documents" give "101_Documents".
                    Dictionary<string, TemplateListConfiguration> templateFromFeatureListsByServerTemplateIDAndTitle = new Dictionary<string, TemplateListConfiguration>();

                    // Read Non feature list templates first
                    // This is a fail saif mechanism

                    string baseTemplatePath = (string.Format("{0}\\TEMPLATE\\SiteTemplates\\{1}", this._manager.NetworkConfiguration.WebServerExtensionLocation, (wt as SPCustomWebTemplate).BaseTemplateName));
                    // The base path takes the form
                    // <WebServerExtensionLocation>\TEMPLATE\SiteTemplates\<BaseTemplateName>. A
                    // missing folder or ONET.xml leaves the dictionary empty without an error.
                    try
                    {
                        if (Directory.Exists(baseTemplatePath))
                        {
                            string onetpath = string.Format("{0}\\XML\\ONET.xml", baseTemplatePath);

                            if (File.Exists(onetpath))
                            {
                                XmlDocument onetDoc = new XmlDocument();
                                onetDoc.Load(onetpath);

                                // Each ListTemplate in the base ONET.xml is used only if
                                // LISTS\<Name>\SCHEMA.XML exists under the base folder, and those
                                // without a schema file are skipped silently.
                                XmlNodeList listNodesNonFeature = onetDoc.SelectNodes("/Project/ListTemplates/ListTemplate");
                                foreach (XmlNode listTemplateNode in listNodesNonFeature)
                                {
                                    string listName = XmlUtils.GetNodeAttrStr(listTemplateNode, "Name");

                                    string listTemplatePath = string.Format("{0}\\LISTS\\{1}\\SCHEMA.XML", baseTemplatePath, listName);
                                    if (File.Exists(listTemplatePath))
                                    {
                                        XmlDocument schemaDoc = new XmlDocument();
                                        schemaDoc.Load(listTemplatePath);

                                        ListTemplate template = GetListTemplateFromXml(listTemplateNode, schemaDoc, lcid);
                                        if (template != null)
                                        {
                                            templateListsByServerTemplateID[template.ServerTemplate] = template;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failure here is only logged, so the solution's feature lists are still
                        // processed with whatever base list templates were read before the error.
                        WriteLogERError("Error reading non feature list templates of site '{0}' from location '{1}'", wt.Name, baseTemplatePath, ex);
                    }

                    // Read feature list templates:
                    string listTemplatesFeatureId = wspPackage.GetFeature(WSPElementType.ListTemplate).FirstOrDefault();
                    // Only the first list template feature in the package is used. When there is
                    // none, wt's list templates and configurations are left as they were.
                    if (!string.IsNullOrEmpty(listTemplatesFeatureId))
                    {
                        XmlDocument featureManifest = wspPackage.LoadAsXmlDocument(listTemplatesFeatureId);
                        XmlDocument allList = wspPackage.LoadFeatureElementManifest(listTemplatesFeatureId, featureManifest, "Elements.xml");

                        #region customlist4 handling by SPList retrieval method

                        // The branch depends on whether the site feature manifest marks a custom
                        // site template. The two branches walk different child nodes of the
                        // elements document and treat existing entries differently.
                        if (!wspPackage.IsCustomSiteTemplate(siteFeatureManifest))
                        {
                            // Takes the document's second child node as the container of list
                            // elements, whereas the custom branch below takes the first.
                            foreach (XmlNode featureListNode in allList.ChildNodes[1].ChildNodes) // Element has to be List type since wspPackage.GetFeature(WSPElementType.ListTemplate) was used earlier
                            {
                                // In this branch every attribute is read from the node's next
                                // sibling, so the last child, which has none, is skipped.
                                if (featureListNode.NextSibling == null) continue; // No exception that a XmlNode element was not found. In future if we want to find additional feature list types, we can add handling here.

                                string templateTitle = XmlUtils.GetNodeAttrStr(featureListNode.NextSibling, "Title");
                                string listTemplateIdFromFeatureId = XmlUtils.GetNodeAttrStr(featureListNode.NextSibling, "FeatureId");
                                int templateType = XmlUtils.GetNodeAttrInt(featureListNode.NextSibling, "TemplateType", -1);
                                bool rootWebOnlyListTemplate = XmlUtils.GetNodeAttrBool(featureListNode.NextSibling, "RootWebOnly", false);
                                string featureListUrl = XmlUtils.GetNodeAttrStr(featureListNode.NextSibling, "Url");

                                // Entries without a Title are ignored entirely.
                                if (!string.IsNullOrEmpty(templateTitle))
                                {
                                    Guid listTemplateIdFromFeature = Utils.IsGuid(listTemplateIdFromFeatureId) ? new Guid(listTemplateIdFromFeatureId) : Guid.Empty;
                                    // A FeatureId that is not a GUID is looked up as Guid.Empty.
                                    Feature feature = FeatureManager.GetFeature(lcid, listTemplateIdFromFeature);

                                    // Titles without the "TzDeployer_" prefix count as feature
                                    // list templates and become list configurations. Titles with
                                    // the prefix feed the list template dictionary instead.
                                    bool isTemplateFromFeature = !templateTitle.StartsWith("TzDeployer_");
                                    try
                                    {
                                        TemplateListConfiguration templateConfig = null;
                                        if (isTemplateFromFeature)
                                        {
                                            string customSchemaFile = XmlUtils.GetNodeAttrStr(featureListNode.NextSibling, "CustomSchema");
                                            string customSchemaPath = Path.Combine(Directory.GetParent(listTemplatesFeatureId).FullName, customSchemaFile);

                                            // If the base ONET.xml already gave a template of this
                                            // type, that object is updated from the CustomSchema
                                            // file, or from nothing when there is no file, and
                                            // wrapped in a configuration. Otherwise a new
                                            // configuration is built from the feature folder.
                                            if (templateListsByServerTemplateID.TryGetValue(templateType, out ListTemplate listTemplate))
                                            {
                                                if (!string.IsNullOrEmpty(customSchemaFile))
                                                {
                                                    XmlDocument featureListDoc = new XmlDocument();
                                                    featureListDoc.Load(customSchemaPath);
                                                    SetTemplateProperties(featureListDoc.DocumentElement, listTemplate, true);
                                                }
                                                else
                                                {
                                                    SetTemplateProperties(null, listTemplate, true);
                                                }
                                                // In this branch the configuration takes the
                                                // existing template's own title rather than the
                                                // element's Title.
                                                templateConfig = new TemplateListConfiguration(listTemplate, featureListUrl, listTemplate.Title, rootWebOnlyListTemplate);
                                            }
                                            else
                                            {
                                                customSchemaPath = Directory.GetParent(listTemplatesFeatureId).FullName;
                                                templateConfig = GetCustomWebListTemplate(customSchemaPath, featureListNode.NextSibling, lcid, quickLaunchEnabledLists, true) as TemplateListConfiguration;
                                            }

                                            // When two entries give the same server template and
                                            // title, the first configuration is kept and later
                                            // ones are dropped.
                                            if (templateConfig != null)
                                            {
                                                //Configs may by duplicated!!!
                                                if (!templateFromFeatureListsByServerTemplateIDAndTitle.ContainsKey(templateConfig.ServerTemplate + "_" + templateConfig.Title))
                                                {
                                                    templateFromFeatureListsByServerTemplateIDAndTitle.Add(templateConfig.ServerTemplate + "_" + templateConfig.Title, templateConfig);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Prefixed entries never replace a template type that
                                            // is already known, whether it came from the base
                                            // ONET.xml or from an earlier entry.
                                            if (templateListsByServerTemplateID.ContainsKey(templateType))
                                                continue;

                                            // Without a feature GUID the template is built from
                                            // the feature folder's files. With a GUID, the
                                            // feature's own template for this type is used and is
                                            // stored only if not hidden.
                                            if (listTemplateIdFromFeature == Guid.Empty)
                                            {
                                                ListTemplate template = GetCustomWebListTemplate(Directory.GetParent(listTemplatesFeatureId).FullName, featureListNode.NextSibling, lcid, quickLaunchEnabledLists, false);
                                                if (template != null && !templateListsByServerTemplateID.ContainsKey(template.ServerTemplate))
                                                {
                                                    template.IsHidden = template.IsHidden || isTemplateFromFeature;
                                                    templateListsByServerTemplateID[template.ServerTemplate] = template;
                                                }
                                            }
                                            else
                                            {
                                                ListTemplate template = feature.FeatureListTemplateHash[templateType];
                                                if (!template.IsHidden)
                                                {
                                                    templateListsByServerTemplateID[template.ServerTemplate] = template;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one entry is logged with its feature id and
                                        // title, and the loop moves on to the next entry.
                                        Log.WriteLine(LogLevel.ERROR, SPSTemplateManager.MANAGERLOG, "Failed retrieving list template (FeatureID = '{0}', Title = '{1}') of web template '{2}' for language '{3}'",
                                                      listTemplateIdFromFeature, templateTitle, templateName, lcid, ex);
                                    }
                                }
                            }
                        }
                        else // It is a custom feature list template. Different behavior than standard list templates.
                        {
                            // Records template types whose feature list template was made visible
                            // for a custom list title, so later feature entries of that type keep
                            // those flags.
                            List<int> processedUserTemplates = new List<int>();
                            // In the custom branch the attributes come from each node itself.
                            foreach (XmlNode featureListNode in allList.ChildNodes[0].ChildNodes) // Element has to be List type since wspPackage.GetFeature(WSPElementType.ListTemplate) was used earlier
                            {
                                string templateTitle = XmlUtils.GetNodeAttrStr(featureListNode, "Title");
                                string listTemplateIdFromFeatureId = XmlUtils.GetNodeAttrStr(featureListNode, "FeatureId");
                                int templateType = XmlUtils.GetNodeAttrInt(featureListNode, "TemplateType", -1);
                                bool rootWebOnlyListTemplate = XmlUtils.GetNodeAttrBool(featureListNode, "RootWebOnly", false);
                                string featureListUrl = XmlUtils.GetNodeAttrStr(featureListNode, "Url");

                                // Micro feed list entries are never processed.
                                if (templateType == (int)SPListTemplateType.MicroFeedList)
                                    continue;

                                if (!string.IsNullOrEmpty(templateTitle))
                                {
                                    Guid listTemplateIdFromFeature = Utils.IsGuid(listTemplateIdFromFeatureId) ? new Guid(listTemplateIdFromFeatureId) : Guid.Empty;
                                    Feature feature = FeatureManager.GetFeature(lcid, listTemplateIdFromFeature);
                                    bool isTemplateFromFeature = !templateTitle.StartsWith("TzDeployer_");
                                    try
                                    {
                                        if (isTemplateFromFeature)
                                        {
                                            // "Form Templates" entries are skipped for these two
                                            // web template names only.
                                            if (templateName == "SITEPAGEPUBLISHING#0" && templateTitle == "Form Templates")
                                                continue;

                                            if (templateName == "STS#3" && templateTitle == "Form Templates")
                                                continue;

                                            string customSchemaFile = XmlUtils.GetNodeAttrStr(featureListNode, "CustomSchema");
                                            string customSchemaPath = Path.Combine(Directory.GetParent(listTemplatesFeatureId).FullName, customSchemaFile);

                                            TemplateListConfiguration templateConfig;
                                            if (templateListsByServerTemplateID.TryGetValue(templateType, out ListTemplate listTemplate))
                                            {
                                                XmlDocument featureListDoc = new XmlDocument();
                                                // With no CustomSchema the document stays empty, its
                                                // DocumentElement is null, and SetTemplateProperties
                                                // gets null as in the non-custom branch.
                                                if (!string.IsNullOrEmpty(customSchemaFile))
                                                {
                                                    featureListDoc.Load(customSchemaPath);
                                                }

                                                // The flags are saved before SetTemplateProperties
                                                // can change them. If an earlier "TzDeployer_"
                                                // custom list entry of this type forced them
                                                // visible, the object found here is that same
                                                // instance, and restoring the saved values keeps it
                                                // visible.
                                                bool isHiddenWeb_templateType = listTemplate.IsHidden;
                                                bool isHiddenList_templateType = listTemplate.IsHiddenList;
                                                var ishiddden_EnableAttachments = listTemplate.EnableAttachments;
                                                SetTemplateProperties(featureListDoc.DocumentElement, listTemplate, true);

                                                // Unlike the non-custom branch, the configuration
                                                // takes the element's Title, so several entries of
                                                // one type with different titles give separate
                                                // configurations.
                                                templateConfig = new TemplateListConfiguration(listTemplate, featureListUrl, templateTitle, rootWebOnlyListTemplate);

                                                if (processedUserTemplates.Contains(templateType))
                                                {
                                                    listTemplate.IsHidden = isHiddenWeb_templateType;
                                                    listTemplate.IsHiddenList = isHiddenList_templateType;
                                                    listTemplate.EnableAttachments = ishiddden_EnableAttachments;
                                                }
                                            }
                                            else
                                            {
                                                customSchemaPath = Directory.GetParent(listTemplatesFeatureId).FullName;
                                                templateConfig = GetCustomWebListTemplate(customSchemaPath, featureListNode, lcid, quickLaunchEnabledLists, true) as TemplateListConfiguration;
                                            }

                                            if (templateConfig != null)
                                            {
                                                //Configs may by duplicated!!!
                                                if (!templateFromFeatureListsByServerTemplateIDAndTitle.ContainsKey(templateConfig.ServerTemplate + "_" + templateConfig.Title))
                                                {
                                                    templateFromFeatureListsByServerTemplateIDAndTitle.Add(templateConfig.ServerTemplate + "_" + templateConfig.Title, templateConfig);
                                                }
                                            }

                                            // Feature list templates end here and never reach the
                                            // dictionary code for prefixed entries below.
                                            continue;
                                        }

                                        // As in the non-custom branch, a prefixed entry does not
                                        // replace a template type that is already known.
                                        if (templateListsByServerTemplateID.ContainsKey(templateType))
                                            continue;

                                        // A missing feature in FeatureManager also falls back to
                                        // building from the feature folder, whereas the non-custom
                                        // branch checks only the GUID.
                                        if (listTemplateIdFromFeature == Guid.Empty || feature == null)
                                        {
                                            ListTemplate template = GetCustomWebListTemplate(Directory.GetParent(listTemplatesFeatureId).FullName, featureListNode, lcid, quickLaunchEnabledLists, false);
                                            if (template != null && !templateListsByServerTemplateID.ContainsKey(template.ServerTemplate))
                                            {
                                                template.IsHidden = template.IsHidden || isTemplateFromFeature;
                                                templateListsByServerTemplateID[template.ServerTemplate] = template;
                                            }
                                        }
                                        else
                                        {
                                            // The template object is taken from the feature's
                                            // hash, so the changes below also alter the object
                                            // that FeatureManager holds for this language.
                                            var featureListTemplateHashByKey = feature.FeatureListTemplateHash[templateType];

                                            if (templateTitle != null)
                                            {
                                                // Both spellings are compared in lower case, so
                                                // "TzDeployer_CustomList" matches and its feature
                                                // template is forced visible with attachments
                                                // enabled.
                                                if (templateTitle.ToLower().Equals("tzdeployer_customlist") ||
                                                    templateTitle.ToLower().Equals("tzdeployer_custom list"))
                                                {
                                                    featureListTemplateHashByKey.IsHidden = false;
                                                    featureListTemplateHashByKey.IsHiddenList = false;
                                                    featureListTemplateHashByKey.EnableAttachments = true;

                                                    processedUserTemplates.Add(templateType);
                                                }
                                            }

                                            // Hidden feature templates are not stored, so a custom
                                            // list template forced visible above is always stored.
                                            if (!featureListTemplateHashByKey.IsHidden)
                                            {
                                                templateListsByServerTemplateID[featureListTemplateHashByKey.ServerTemplate] = featureListTemplateHashByKey;
                                            }

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.WriteLine(LogLevel.ERROR, SPSTemplateManager.MANAGERLOG, "Failed retrieving list template (FeatureID = '{0}', Title = '{1}') of web template '{2}' for language '{3}'",
                                                      listTemplateIdFromFeature, templateTitle, templateName, lcid, ex);
                                    }
                                }
                            }
                        }

                        #endregion

                        // The configurations are handed over in the dictionary's enumeration
                        // order, one per server template and title key.
                        List<TemplateListConfiguration> values = new List<TemplateListConfiguration>();
                        values.AddRange(templateFromFeatureListsByServerTemplateIDAndTitle.Values);
                        wt.SetListConfigurations(values.ToArray());

                        // The collection replaces wt's list templates with the combined base and
                        // feature templates gathered above.
                        wt.ListTemplates = new ListTemplateCollection(templateListsByServerTemplateID.Values);
                    }
                }
            }
            finally
            {
                if (wspPackage != null)
                {
                    wspPackage.Dispose();
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the list templates of every feature that is activated at web scope on the site
        /// and known to FeatureManager for this language. It gives an empty collection when no
        /// feature is active or when any step throws.
        /// </summary>
        public override ListTemplateCollection GetListTemplateFromActivatedFeatures(Site partialSite, uint lcid)
        {
            ListTemplateCollection lItems = new ListTemplateCollection();

            try
            {
                List<Guid> lItemsTemp = new List<Guid>();

                // The remote service is reached by casting the contents manager to
                // SPS2007ContentsManager, and a failed cast ends up in the catch below.
                lItemsTemp.AddRange(((SPS2007ContentsManager)_manager).RemoteService.GetActivatedFeatures(partialSite.Url, TSFeatureScope.Web));
                Guid[] activeFeatureGuids = lItemsTemp.ToArray();

                if (activeFeatureGuids.Length > 0)
                {
                    // Features are read lazily: only when none are loaded for this language are
                    // the property sets and features loaded, in the same order as in
                    // ReadGlobalTemplatesFromDisc.
                    if (FeatureManager.GetFeaturesCount(lcid) == 0)
                    {
                        FeatureManager.Clear(lcid);
                        HandleBaseTypePropertySets(lcid);
                        FeatureManager.ReadFeatures(lcid);
                    }
                    // Active features that FeatureManager doesn't know, or that have no list
                    // template hash, add nothing.
                    foreach (Guid featureId in activeFeatureGuids)
                    {
                        if (FeatureManager.ContainsFeature(lcid, featureId))
                        {
                            Feature feature = FeatureManager.GetFeature(lcid, featureId);
                            if (feature != null && feature.FeatureListTemplateHash != null)
                            {
                                lItems.AddRange(feature.FeatureListTemplateHash.Values);
                            }
                        }
                    }
                    // Once active features were found this returns the collected templates, even
                    // when none matched.
                    return lItems;
                }
            }
            catch (Exception ex)
            {
                LogWriteLine("Could not get list templates from activated features for site {0}", partialSite.Url, ex);
            }
            return new ListTemplateCollection(0);
        }
        
        /// <summary>
        /// Loads the field property sets per base type from GLOBAL\ONET.XML under the chosen
        /// template path. The sets are built only while the collection is empty, so they are loaded
        /// once and reused by later calls.
        /// </summary>
        protected override void HandleBaseTypePropertySets(uint lcid)
        {
            if (BaseTypePropertySetsOfGlobalTemplate.Count == 0)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(this._manager._customTemplateXml);

                XmlNodeList templatesList = doc.DocumentElement.SelectNodes("/CustomTemlate/Templates");
                string GlobalTemplatePath;

                //For SP2010 Admin and SP2010 Online
                if (_manager.SPType == SharePointType.SP2010Online || _manager.SPType == SharePointType.SP2010Admin)
                {
                    GlobalTemplatePath = XmlUtils.GetNodeAttrStr(templatesList.Item(1), "path");

                }
                else
                //For SPS2007
                {
                    GlobalTemplatePath = XmlUtils.GetNodeAttrStr(templatesList.Item(0), "path");
                }

                if (!Path.IsPathRooted(GlobalTemplatePath))
                {
                    GlobalTemplatePath = Path.Combine(Utils.GetExeFilePath(), GlobalTemplatePath);
                }

                // For example, a template path of C:\Templates gives
                // C:\Templates\TEMPLATE\GLOBAL\ONET.XML. Load failures are not caught here and go
                // to the caller.
                string onetGlobalPath = string.Format("{0}\\TEMPLATE\\GLOBAL\\ONET.XML", GlobalTemplatePath);
                XmlDocument onetDoc = new XmlDocument();
                onetDoc.Load(onetGlobalPath);

                BaseTypePropertySetsOfGlobalTemplate = GetBaseTypePropertySets(onetDoc);
            }
        }

        /// <summary>
        /// Builds one ListTemplate, or a TemplateListConfiguration when isTemplateList is set, from
        /// a list element. Hidden lists and ignored URLs give null. Fields come from the base type
        /// property sets for the list's BaseType, overlaid with the element's own fields and then
        /// turned into properties.
        /// </summary>
        protected override ListTemplate GetTemplateListFromXml(uint lcid, string sType, XmlNode listNode, List<string> quickLaunchEnabledLists, bool isTemplateList)
        {
            bool elementHiddenList = ResourceReader.GetNodeAttrBool(listNode, "HiddenList", false);
            if (elementHiddenList) return null;

            string elementTitle = ResourceReader.GetNodeAttr(listNode, "Title");
            string elementUrl = ResourceReader.GetNodeAttr(listNode, "Url");
            if (Array.IndexOf(Constants.ListsWeIgnore, elementUrl) != -1) return null;

            string rWebOnly = ResourceReader.GetNodeAttr(listNode, "RootWebOnly");
            string DisplayName = ResourceReader.GetNodeAttr(listNode, "DisplayName");

            // bool.Parse accepts only "true" or "false" in any case and throws on other values, so
            // a malformed RootWebOnly or ForceCheckout fails the whole template.
            bool rootWebOnly = rWebOnly != null && bool.Parse(rWebOnly);
            int vBaseType = ResourceReader.GetNodeAttrInt(listNode, "BaseType", -1);
            string chkout = ResourceReader.GetNodeAttr(listNode, "ForceCheckout");
            bool forceCheckout = chkout != null && bool.Parse(chkout);
            bool moderatedList = XmlUtils.GetNodeAttrBool(listNode, "ModeratedList", false);
            bool enableModeration = XmlUtils.GetNodeAttrBool(listNode, "ModerationType", false);
            // sType must be numeric, or int.Parse throws.
            int templateType = int.Parse(sType);

            XmlNamespaceManager xmlNamespaceManager = null;
            // When the root element declares a default namespace, it is bound to the "sln" prefix,
            // because unprefixed XPath steps would not match namespaced elements.
            string featureNSVal = XmlUtils.GetNodeAttrStr(listNode.OwnerDocument.DocumentElement, "xmlns");
            if (!string.IsNullOrEmpty(featureNSVal))
            {
                xmlNamespaceManager = new XmlNamespaceManager(listNode.OwnerDocument.NameTable);
                xmlNamespaceManager.AddNamespace("sln", featureNSVal);
            }

            // The dictionary is copied so merging doesn't change the shared sets. A BaseType
            // missing from the sets, including the -1 default, makes this lookup fail.
            Dictionary<string, XmlElement> propertySetsForListType = new Dictionary<string, XmlElement>(BaseTypePropertySetsOfGlobalTemplate[vBaseType]);

            XmlNodeList fieldNodesNamespace = xmlNamespaceManager != null ? listNode.SelectNodes("sln:MetaData/sln:Fields/*[local-name()='Field']", xmlNamespaceManager)
                                                                          : listNode.SelectNodes("MetaData/Fields/*[local-name()='Field']");

            if (fieldNodesNamespace == null)
            {
                LogWriteLine("GetTemplateListFromXml - Invalid Field Node!");
                return null;
            }

            if (fieldNodesNamespace.Count > 0)
            {
                //our stuff should come last. doesn't trust the hashtable to keep the order of insertion.
                foreach (XmlNode fieldNode in fieldNodesNamespace)
                {
                    string fieldName = ResourceReader.GetNodeAttr(fieldNode, "Name");
                    if (fieldName != null)
                    {
                        XmlElement elem;
                        // A field that also exists in the base set is merged into a deep clone of
                        // the base element, so the shared base element stays untouched. For
                        // example, base Title with Required="FALSE" plus a list field with
                        // Required="TRUE" gives a clone with Required="TRUE".
                        if (propertySetsForListType.TryGetValue(fieldName, out elem))
                        {
                            elem = (XmlElement)elem.CloneNode(true);
                            foreach (XmlAttribute attr in fieldNode.Attributes)
                                elem.SetAttribute(attr.Name, attr.Value);

                            if (fieldNode["CHOICES"] != null)
                            {
                                // CHOICES and Default children are imported into the clone's
                                // document before they are appended, because nodes cannot move
                                // between documents.
                                XmlNode choices = elem.OwnerDocument.ImportNode(fieldNode["CHOICES"].CloneNode(true), true);
                                elem.AppendChild(choices);
                            }

                            if (fieldNode["Default"] != null)
                            {
                                XmlNode defaultValue = elem.OwnerDocument.ImportNode(fieldNode["Default"].CloneNode(true), true);
                                elem.AppendChild(defaultValue);
                            }

                            propertySetsForListType[fieldName] = elem;
                        }
                        else
                        {
                            // Fields not in the base set are added as they stand, as new entries.
                            propertySetsForListType[fieldName] = fieldNode as XmlElement;
                        }
                    }
                }
            }

            // Fields that FieldNodeToProperty cannot turn into a property give null and are
            // dropped.
            var fieldNodesNamespaceList = ((from XmlElement fieldNode in propertySetsForListType.Values
                                            select FieldNodeToProperty(fieldNode, lcid, true)).Where(prop => prop != null));
            PropertyCollection propertyCollection = new PropertyCollection(fieldNodesNamespaceList);

            var listTemplate = isTemplateList ? (ListTemplate)new TemplateListConfiguration(elementTitle, elementUrl, templateType, rootWebOnly, forceCheckout, propertyCollection)
                                              : new ListTemplate(elementTitle, elementUrl, templateType, rootWebOnly, forceCheckout, propertyCollection);

            string attrFeatureId = ResourceReader.GetNodeAttr(listNode, "FeatureId", null);
            if (!string.IsNullOrEmpty(attrFeatureId) && Utils.IsGuid(attrFeatureId))
            {
                listTemplate.FeatureId = new Guid(attrFeatureId);
            }


            // Without a namespace the content type search starts from the document root (//List),
            // not from listNode, so it can pick up content types of other List elements in the
            // same document.
            XmlNodeList contentTypeListNode = xmlNamespaceManager != null ? listNode.SelectNodes("sln:MetaData/sln:ContentTypes/*[local-name()='ContentType']", xmlNamespaceManager)
                                                                          : listNode.SelectNodes("//List/MetaData/ContentTypes/*[local-name()='ContentType']");

            if (contentTypeListNode != null)
            {
                Property contentTypeProp = propertyCollection.GetPropertyByName("ContentType");

                if (contentTypeProp != null)
                {
                    // Content type choices are filled only when the ContentType property exists
                    // and has no choices yet. The "TzDeployer_" prefix is removed from each name,
                    // so "TzDeployer_Task" becomes "Task".
                    if (contentTypeProp.Choices == null)
                    {
                        List<string> contentTypes = new List<string>();
                        foreach (XmlNode contentTypeNode in contentTypeListNode)
                        {
                            string contentTypeName = SPSUtils.GetNodeAttr(contentTypeNode, "Name");
                            contentTypeName = contentTypeName.Replace("TzDeployer_", string.Empty);
                            contentTypes.Add(contentTypeName);
                        }

                        if (contentTypes.Count > 0)
                        {
                            contentTypeProp.Choices = contentTypes.ToArray();
                        }
                    }
                }
            }

            // An empty DisplayName falls back to the Title.
            DisplayName = string.IsNullOrEmpty(DisplayName) ? elementTitle : DisplayName;
            listTemplate.DisplayName = DisplayName;
            // SetTemplateProperties runs before the explicit settings below, so moderation,
            // BaseType, quick launch, hidden flags and language set below take precedence over its
            // values.
            SetTemplateProperties(listNode, listTemplate, true);

            // Moderation is only ever turned on here, never off.
            if (moderatedList | enableModeration)
            {
                listTemplate.EnableModeration = true;
            }
            //Get the right BaseType Id
            if (templateType == (int)SPListTemplateType.DiscussionBoard)
            {
                listTemplate.BaseType = SPBaseType.DiscussionBoard;
            }
            else
            {
                listTemplate.BaseType = (SPBaseType)vBaseType;
            }

            // Handle quick launch lists
            if (quickLaunchEnabledLists != null && quickLaunchEnabledLists.Contains(elementTitle))
            {
                listTemplate.EnableQuickLaunch = listTemplate.OnQuickLaunch = true;
            }

            // Hidden lists have already returned null, so both flags end up false here.
            listTemplate.IsHidden = listTemplate.IsHiddenList = elementHiddenList;
            listTemplate.Language = Convert.ToInt32(lcid);
            return listTemplate;
        }

        /// <summary>
        /// Returns BASE.XML from the chosen template path and caches it under the language. A
        /// cached document with empty OuterXml is ignored and read again. Any failure is wrapped in
        /// SPS2003HandlerException.
        /// </summary>
        public override XmlDocument GetBaseTemplateXml(uint lcid)
        {
            try
            {
                XmlDocument baseDoc;
                if (_baseTemplateXmlCache.TryGetValue(lcid, out baseDoc) && baseDoc.OuterXml.Length > 0)
                {
                    return baseDoc;
                }
                
                XmlDocument doc = new XmlDocument();
                doc.Load(this._manager._customTemplateXml);

                XmlNodeList templatesList = doc.DocumentElement.SelectNodes("/CustomTemlate/Templates");
                string GlobalTemplatePath;
                if (_manager.SPType == SharePointType.SP2010Admin || _manager.SPType == SharePointType.SP2010Online)
                {
                    GlobalTemplatePath = XmlUtils.GetNodeAttrStr(templatesList.Item(1), "path");
                }
                else
                {
                    GlobalTemplatePath = XmlUtils.GetNodeAttrStr(templatesList.Item(0), "path");
                }
                // BASE.XML is appended before the rooting check, so a relative template path such
                // as Templates becomes <exe folder>\Templates\TEMPLATE\XML\BASE.XML.
                GlobalTemplatePath = Path.Combine(GlobalTemplatePath, "TEMPLATE\\XML\\BASE.XML");
                if (!Path.IsPathRooted(GlobalTemplatePath))
                {
                    GlobalTemplatePath = Path.Combine(Utils.GetExeFilePath(), GlobalTemplatePath);
                }
                XmlDocument doc1 = new XmlDocument();
                doc1.Load(GlobalTemplatePath);
                // Every language loads the same file but keeps its own cached copy.
                _baseTemplateXmlCache[lcid] = doc1;
                return doc1;
            }
            catch (Exception ex)
            {
                throw new SPS2003HandlerException("Failed to get the Base Template Xml (BASE.XML) for language '{0}'", lcid, ex);
            }
        }

        /// <summary>
        /// Decides from the base type and template type alone. Document libraries allow folders
        /// unless they are web page libraries. Discussion boards, surveys, status lists and the
        /// listed catalog and user information types do not. Every other combination does.
        /// </summary>
        protected override bool DoesListTemplateAllowFolderCreation(Guid featureId, int baseType, int templateType, uint lcid)
        {
            if (baseType == (int)SPBaseType.DocumentLibrary)
            {
                return templateType != (int)SPListTemplateType.WebPageLibrary;
            }

            if (baseType == (int)SPBaseType.DiscussionBoard || baseType == (int)SPBaseType.Survey)
            {
                return false;
            }

            if (templateType == (int)SPListTemplateType.StatusList)
            {
                return false;
            }

            if (templateType == (int)SPListTemplateType.WebTemplateCatalog || templateType == (int)SPListTemplateType.WebPartCatalog || templateType == (int)SPListTemplateType.ListTemplateCatalog || templateType == (int)SPListTemplateType.UserInformation ||
                templateType == (int)SPListTemplateType.WebPageLibrary || templateType == (int)SPListTemplateType.Survey)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Asks the API handler for the site's activated feature GUIDs. A failure is logged and
        /// gives an empty list.
        /// </summary>
        public override List<Guid> GetActiveGuidLists(Site site, uint lcid)
        {
            List<Guid> lItems = new List<Guid>();

            try
            {
                lItems.AddRange(SharePointApiHandler.GetActivatedFeatures(site.Url));
            }
            catch (Exception ex)
            {
                LogWriteLine("Could not get GUID of activated features for site {0}", site.Url, ex);
            }
            return lItems;
        }

        /// <summary>
        /// Converts the templates from the sites web service into Template objects. Any failure is
        /// logged and gives a shared empty array instead of an exception.
        /// </summary>
        public override IEnumerable<Template> GetSiteTemplates(string siteUrl, uint lcid)
        {
            try
            {
                return ConvertRSTemplatesToTemplates(GetSiteRSTemplates(siteUrl, lcid));
            }
            catch (Exception ex)
            {
                LogWriteLine("Failed getting site templates.", ex);
                return Collection.EmptyArray<Template>.Instance;
            }
        }

        public override SPWebTemplateCollection GetSiteCustomWebTemplates(Site site, uint lcid)
        {
            return SharePointApiHandler.GetSiteCustomWebTemplates(site, lcid);
        }

        /// <summary>
        /// Calls the sites web service at siteUrl for the given language. Each returned template is
        /// copied into an RSTemplate by PropertyHandler, which pairs the two types' public
        /// properties. A non-zero status code throws.
        /// </summary>
        public List<RSTemplate> GetSiteRSTemplates(string siteUrl, uint lcid)
        {
            try
            {
                uint status;
                SPS2007SitesWs.Sites sitesServiceProxy = new SPS2007SitesWs.Sites(siteUrl, true);
                SPS2007SitesWs.Template[] templates;
                status = sitesServiceProxy.GetSiteTemplates(lcid, out templates);
                if (status != 0)
                {
                    throw new SPS2003HandlerException("WbService call to GetSiteTemplates failed wiht error code {0}", status);
                }

                List<RSTemplate> ltemplates = new List<RSTemplate>();

                foreach (SPS2007SitesWs.Template template in templates)
                {
                    RSTemplate rs1 = new RSTemplate();

                    PropertyHandler.SetProperties(typeof(SPS2007SitesWs.Template).GetProperties(), typeof(RSTemplate).GetProperties(), template, rs1);
                    ltemplates.Add(rs1);
                }
                return ltemplates;
            }
            catch (Exception exc)
            {
                // The error is logged under its own log name and then rethrown, so callers such as
                // GetSiteTemplates still see the failure.
                Log.WriteLine("SPRemoteHandler", "Failed to get site templates for site '{0}'", siteUrl, exc);
                throw exc;
            }
        }
        
        /// <summary>
        /// Downloads the custom template file at templateUrl. A failed download logs a warning and
        /// returns null, so callers must handle a null stream.
        /// </summary>
        public override Stream GetCustomTemplateFile(string templateUrl)
        {
            try
            {
                return O365WebUtils.DownloadData(templateUrl);

            }
            catch (Exception ex)
            {
                WriteLogERWarning("Failed to get the file for Custom template '{0}'", templateUrl, ex);
            }
            return null;
        }
    }
}
