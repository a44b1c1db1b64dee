/*
 * Builds web template definitions for a remote target from local files and answers site-level
 * template and feature queries through remote calls. ReadGlobalTemplatesFromDisc loads base-type
 * field defaults first (HandleBaseTypePropertySets) and reloads the feature manager for the
 * language. It then reads the custom template XML and opens each listed WSP package through
 * SetSiteCustomTemplateListTemplateAndConfig, which merges list templates from ONET.xml, the
 * package's feature elements and loaded features. GetTemplateListFromXml relies on the property
 * sets loaded earlier, so those must be present before list XML is parsed. Site queries go to the
 * sites web service, the contents manager's remote service or the injected API handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.IO;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;
using Talnelio.Common.SPWebServicesHelper.SPS2007SitesWs;
using Talnelio.Common.RemoteUtils;
using Talnelio.O365.Utils;

using SPBaseType = Talnelio.Common.SPS2003Handler.SPBaseType;
using SPSContentsManager = Talnelio.Common.SPS2003Handler.SPSContentsManager;
using Template = Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs.Template;
using SPS2007Template = Talnelio.Common.SPWebServicesHelper.SPS2007SitesWs.Template;
using SPS2007Sites = Talnelio.Common.SPWebServicesHelper.SPS2007SitesWs.Sites;


namespace Talnelio.Common.SPRemoteHandler
{
    /// <summary>
    /// Global templates come from the custom template XML and WSP packages on local disk. Per-site
    /// data (activated features, site templates, custom web templates) is fetched remotely, and the
    /// custom template file is downloaded by URL.
    /// </summary>
    public class SPRemoteTemplateManager : SPS2010TemplateManager
    {
        #region ctor
        /// <summary>
        /// Used only for per-site remote calls (activated feature ids and site custom web
        /// templates). It is assigned once in the constructor and never replaced.
        /// </summary>
        private ApiHandlerBase SharePointApiHandler;

        /// <summary>
        /// The contents manager goes to the base constructor. The API handler is stored as given,
        /// with no null check, for the remote feature and custom template queries below.
        /// </summary>
        public SPRemoteTemplateManager(SPSContentsManagerBase manager, ApiHandlerBase sharePointApiHandler) :
            base(manager)
        {
            SPSTemplateManager.LogWriteLine("Initiated SPSOnlineTemplateManager");

            SharePointApiHandler = sharePointApiHandler;
        }
        #endregion

        private readonly string[] defaultSP13TemplateName = new[] {"STS#0", "STS#1", "BLOG#0", "BDR#0",
            "SRCHCENTERLITE#0", "visprus#0", "ENTERWIKI#0", "CMSPUBLISHING#0", "BLANKINTERNET#0", "BLANKINTERNET#2",
            "PROJECTSITE#0", "GROUP#0"};

        /// <summary>
        /// Returning an empty collection means this override adds no custom global templates by
        /// this path.
        /// </summary>
        protected override SPWebTemplateCollection GetCustomGlobalTemplates(uint lcid)
        {
            return new SPWebTemplateCollection();
        }

        /// <summary>
        /// Like GetCustomGlobalTemplates, this contributes nothing. Templates listed in the custom
        /// template XML are gathered by ReadGlobalTemplatesFromDisc instead.
        /// </summary>
        protected override SPWebTemplateCollection GetCustomGlobalTemplatesFromCustomXml(uint lcid)
        {
            return new SPWebTemplateCollection();
        }

        /// <summary>
        /// Get all global templates for a given language
        /// </summary>
        /// <param name="lcid"></param>
        /// <returns>Returns SPWebTemplateCollection containing all global templates for a given language</returns>
        protected override SPWebTemplateCollection ReadGlobalTemplatesFromDisc(uint lcid)
        {
            // Set properties BaseTypePropertySetsOfGlobalTemplate with BasePropertySet for each Base Type
            HandleBaseTypePropertySets(lcid);

            // Collect Features
            try
            {
                // Clearing before reading drops features loaded earlier for this language, so a
                // repeated call starts fresh. A failure is only logged, so template reading
                // continues with whatever features were read, and later GetFeature lookups for
                // this lcid see that state.
                base.FeatureManager.Clear(lcid);
                base.FeatureManager.ReadFeatures(lcid);
            }
            catch (Exception ex)
            {
                base.WriteLogERError("Failed to read features for language '{0}'", lcid, ex);
            }


            //Collection of Site Templates to return
            var templateCollection = new SPWebTemplateCollection();

            // ReadOnly global templates from GlobalTemplatePath
            if (!File.Exists(_manager._customTemplateXml))
            {
                // This check is reached only after HandleBaseTypePropertySets, which loads the
                // same file when the property sets are still empty. On a first call, a missing
                // file therefore surfaces as that method's exception rather than this log. Once
                // the property sets are cached, the method returns an empty collection instead.
                base.WriteLogER("Could not find CustomTemplateXml file at path '{0}'", _manager._customTemplateXml);
                return templateCollection;
            }

            var bDoc = new XmlDocument();
            bDoc.Load(_manager._customTemplateXml);
            // The XPath needs the root element to be named exactly CustomTemlate, with Templates
            // children. The code below takes them by position.
            var templatesNode = bDoc.DocumentElement?.SelectNodes("/CustomTemlate/Templates");
            string globalTemplatePath;

            XmlNodeList templateNodeList;

            // SP2013 and SP2016 use the second Templates element, and every other type uses the
            // first. HandleBaseTypePropertySets and GetBaseTemplateXml make the same choice, so
            // the order of these elements in the XML must stay fixed.
            if (_manager.SPType == SharePointType.SP2013 || _manager.SPType == SharePointType.SP2016)
            {
                globalTemplatePath = XmlUtils.GetNodeAttrStr(templatesNode.Item(1), "path");
                // The lcid attribute is matched as a substring of "," followed by the id, so each
                // id needs a leading comma. For example, lcid 1031 matches a Template whose lcid
                // is ",1033,1031", but not one whose lcid is "1031" with no comma.
                templateNodeList = templatesNode.Item(1).SelectNodes($"Template[contains(@lcid,',{lcid}')]");
            }
            else
            {
                globalTemplatePath = XmlUtils.GetNodeAttrStr(templatesNode.Item(0), "path");
                templateNodeList = templatesNode.Item(0).SelectNodes($"Template[contains(@lcid,',{lcid}')]");
            }


            // A relative path is resolved against the executable's folder, so the same XML works
            // wherever the program is installed.
            if (!Path.IsPathRooted(globalTemplatePath))
                globalTemplatePath = Path.Combine(Utils.GetExeFilePath(), globalTemplatePath);


            // The CustomTemplate nodes (located under Templates node) can have few child Template nodes, each specify the location and details of the actual Site Template
            // We will read each CustomTemplate/Template[lcid=lcid]/Name
            foreach (XmlNode aTemplate in templateNodeList)
            {
                string templateName = XmlUtils.GetNodeAttrStr(aTemplate, "name");
                string templateDescription = XmlUtils.GetNodeAttrStr(aTemplate, "description");
                string templateTitle = XmlUtils.GetNodeAttrStr(aTemplate, "title");
                // The id defaults to -1 when the attribute is absent. That value is the rejection
                // signal checked just below.
                int webTemplateId = XmlUtils.GetNodeAttrInt(aTemplate, "id", -1);
                bool rootWebOnly = XmlUtils.GetNodeAttrBool(aTemplate, "rootWebOnly", false);
                
                // Templates without a usable id are logged and skipped. The loop goes on with the
                // next Template node, so one bad entry doesn't stop the rest.
                if (webTemplateId == -1)
                {
                    base.WriteLogER("Invalid web templte id '{0}' for template '{1}' in CustomTemplateXml file '{2}'", webTemplateId, templateName, _manager._customTemplateXml);
                    continue;
                }

                // Templates restricted to the root web are left out of this collection entirely,
                // after a log line.
                if (rootWebOnly)
                {
                    LogWriteLine("Ignoring template '{0}' with RootWebOnly as true", templateName);
                    continue;
                }

                /// 1. Read the Site Template ONET.XML and set Template[lcid=lcid]/Title, Template[lcid=lcid]/Description, Template[lcid=lcid]/ListTemplates and Template[lcid=lcid]/ListConfigurations

                // Load the manifest xml document
                string relPath = XmlUtils.GetNodeAttrStr(aTemplate, "path");
                // The Template's path attribute is combined with the global template path to give
                // the package location. Path.Combine returns relPath unchanged when relPath is
                // already rooted.
                string templateUrl = Path.Combine(globalTemplatePath, relPath);

                // The XML supplies the starting name, description, title and ID. The package read
                // below adds list templates and configurations to this same object.
                SPCustomWebTemplate aNewSite = new SPCustomWebTemplate 
                { 
                    Name = templateName, Description = templateDescription, Title = templateTitle, ID = webTemplateId 
                };

                
                // For each custom template, read and set the related Site Defenition.
                try
                {
                    // Any exception from reading the package drops only this template. It is
                    // caught below and logged, and the remaining Template nodes are still
                    // processed.
                    SetSiteCustomTemplateListTemplateAndConfig(aNewSite, templateName, templateUrl, lcid);
                    
                    // When Using Template ID from ONET.XML for group site, it will return a templateID which will fail when using SPWeb->WebTemplate
                    // so use Constants.GroupSiteTemplateID instead since it cannot be red from the ONET.XML file
                    if (aNewSite.Name == Constants.GroupSiteTemplate)
                    {
                        // The ID is assigned after the package has been read, so it overrides
                        // whatever that read put on the template for the group site name.
                        aNewSite.ID = Constants.GroupSiteTemplateID;
                    }

                    // collect the activated template into collection we will return
                    templateCollection.Add(aNewSite);

                }
                catch (Exception ex)
                {
                    // The template was never added to templateCollection, so a failed package
                    // leaves no partial entry behind.
                    this.WriteLogER("Failed to read the web template '{0}' from the solution file '{1}'", templateName, templateUrl, ex);
                }
            }

            return templateCollection;
        }

        /// <summary>
        /// Opens the WSP package at url. For every site definition feature, it sets the web
        /// template information and then rebuilds wt's list templates and list configurations from
        /// three sources: ONET.xml and list schemas in the web server extension folder, the
        /// package's first Feature element, and features already loaded by FeatureManager.
        /// </summary>
        protected override void SetSiteCustomTemplateListTemplateAndConfig(SPWebTemplate wt, string templateName, string url, uint lcid)
        {
            // Only local package paths are read. An http or https URL returns early without an
            // exception, so the caller still adds wt, but it gets no list templates or
            // configurations from this method.
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                SPSTemplateManager.LogWriteLine("Skipping the Web Template '{0}' ( '{1}' from url '{2}').", wt.Title, wt.Name, url);
                return;
            }

            // The line goes to the error-report log and to the manager log, so each processed
            // template shows up in both.
            WriteLogER("Processing Web Template '{0}' ( '{1}' )", wt.Title, wt.Name);
            SPSTemplateManager.LogWriteLine("Processing Web Template '{0}' ( '{1}' from file '{2}')", wt.Title, wt.Name, url);

            // Open the WSP package (CAB file) and set Site Configuration and Lists

            WSPPackage package = null;
            // The finally block disposes the package even when a feature throws. The exception
            // still reaches the caller, which drops this template.
            try
            {
                package = new WSPPackage(url);

                // Go through each Site Defenition feature
                foreach (var strFeature in package.GetFeature(WSPElementType.SiteDefinition))
                {

                    // For each custom site definition feature defined in the App. We read the Onet.xml file, and add the list templates to the matching SiteTemplate context

                    // This happens if the site definition feature is not present in the cab, impling a bad / invalid cab file
                    if (string.IsNullOrEmpty(strFeature))
                        throw new Exception(string.Format("Site definition feature not found in the custom template '{0}'", url));

                    // Load the manifest xml document
                    XmlDocument manifestDocument = package.LoadAsXmlDocument(strFeature);

                    // Get the feature id

                    Guid featureId = Guid.Empty;
                    // The feature id stays Guid.Empty when the manifest's Id attribute is missing
                    // or not a GUID, and that empty id is passed on to SetWebTemplateInformation.
                    string strFeatureId = XmlUtils.GetNodeAttrStr(manifestDocument.DocumentElement, "Id");
                    if (Utils.IsGuid(strFeatureId))
                        featureId = new Guid(strFeatureId);

                    // Find the site definition node in the manifest document and load the related elements xml document
                    XmlNode siteDefinitionNode = package.LoadFeatureElementManifest(strFeature, manifestDocument, "Elements.xml")
                                                     .SelectSingleNode(@"//sln:WebTemplate", package.WSPNamespaceMgr);


                    // Load the site manifest 
                    XmlDocument siteDefenitionDocument = package.LoadFeatureElementFile(strFeature, manifestDocument, "ONet.xml");

                    // The same IsCustomSiteTemplate result later picks between the two
                    // Elements.xml layouts handled below.
                    bool isCustomSiteTemplate = package.IsCustomSiteTemplate(manifestDocument);

                    // Set custom web template information
                    base.SetWebTemplateInformation(wt, featureId, siteDefinitionNode, isCustomSiteTemplate);

                    // Get quick launch enabled lists from onet.xml for this site definition
                    List<string> quickLaunchEnabledLists = GetQuickLaunchEnabledListsFromSiteManifest(siteDefenitionDocument.DocumentElement);

                    // Get list templates for the site defenition feature

                    // Create a dictioanry with a key of BaseType and value of MS.SP.List object for quick lookup
                    Dictionary<int, ListTemplate> ltcollection = new Dictionary<int, ListTemplate>();

                    // Collection of all custom list templates as Key and Title as value. We need to keep track of custom list templates in the templates, and dependet features.
                    Dictionary<string, TemplateListConfiguration> customListTemplateFeatureState = new Dictionary<string, TemplateListConfiguration>();

                    #region Get Non Feature List Templates (SharePoint 2013 and Above)
                    // The cast needs wt to be an SPCustomWebTemplate, which
                    // ReadGlobalTemplatesFromDisc always passes. Any other SPWebTemplate would
                    // raise InvalidCastException at this point, outside the inner try.
                    string websiteExtensionPath = $@"{_manager.NetworkConfiguration.WebServerExtensionLocation}\TEMPLATE\SiteTemplates\{((SPCustomWebTemplate)wt).BaseTemplateName}";
                    // Failures while reading these on-disk templates are logged, and the package
                    // processing continues. Entries already added to ltcollection stay there.
                    try
                    {
                        if (Directory.Exists(websiteExtensionPath))
                        {
                            string onetFilePath = $@"{websiteExtensionPath}\XML\ONET.xml";
                            if (File.Exists(onetFilePath))
                            {
                                XmlDocument siteManifest = new XmlDocument();
                                siteManifest.Load(onetFilePath);
                                // Each ListTemplate in the site ONET.xml is paired with
                                // LISTS\<Name>\SCHEMA.XML under the same folder. A missing schema
                                // file is skipped silently, and so is a null result from
                                // GetListTemplateFromXml.
                                foreach (XmlNode nonFeatureListTemplate in siteManifest.SelectNodes(@"/Project/ListTemplates/ListTemplate"))
                                {
                                    string templateName1 = XmlUtils.GetNodeAttrStr(nonFeatureListTemplate, "Name");
                                    string listSchemaPath = $@"{websiteExtensionPath}\LISTS\{templateName1}\SCHEMA.XML";

                                    if (File.Exists(listSchemaPath))
                                    {
                                        XmlDocument mDoc = new XmlDocument();
                                        mDoc.Load(listSchemaPath);
                                        ListTemplate listTemp = GetListTemplateFromXml(nonFeatureListTemplate, mDoc, lcid);
                                        if (listTemp != null)
                                        {
                                            // Entries are keyed by ServerTemplate, so a later
                                            // template with the same number replaces an earlier
                                            // one. The lookups below compare these keys with each
                                            // list instance's TemplateType attribute.
                                            ltcollection[listTemp.ServerTemplate] = listTemp;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        base.WriteLogERError("Error reading non feature list templates of site '{0}' from location '{1}'", wt.Name, websiteExtensionPath, exp);
                    }

                    // Get the feature definition of site features
                    // This is used to extract the additional lists that are provisioned by site features
                    string siteFeatureManifestPath = package.GetFeature(WSPElementType.Feature).FirstOrDefault();

                    // Only the first Feature element of the package is used. Without one, this
                    // site definition leaves wt's list templates and list configurations as they
                    // were.
                    if (!string.IsNullOrEmpty(siteFeatureManifestPath))
                    {
                        var siteFeatureManifest = package.LoadAsXmlDocument(siteFeatureManifestPath);
                        // The child nodes of this elements document are read by position below:
                        // index 1 for non-custom site templates and index 0 for custom ones.
                        var siteFeatureManifestElements = package.LoadFeatureElementManifest(siteFeatureManifestPath, siteFeatureManifest, "Elements.xml");

                        if (!package.IsCustomSiteTemplate(manifestDocument))
                        {
                            // Attributes are read from listNode.NextSibling, not from listNode.
                            // The loop therefore handles the second through last child, and the
                            // last child is skipped because it has no following sibling.
                            foreach (XmlNode listNode in siteFeatureManifestElements.ChildNodes[1].ChildNodes)
                            {
                                ///  Iterate through NonFeatureSPListInstance and NonFeatureSPListTemplate and merge with lists defined in Onet.xml
                                ///  In SharePoint 2013 Workflow App, ListTemplate definations are defined in the features defintion affecting the site. These need to be merged with global templates

                                if (listNode.NextSibling == null) continue;
                                string listTitle = XmlUtils.GetNodeAttrStr(listNode.NextSibling, "Title");
                                string listFeatureId = XmlUtils.GetNodeAttrStr(listNode.NextSibling, "FeatureId");
                                int listBaseType = XmlUtils.GetNodeAttrInt(listNode.NextSibling, "TemplateType", -1);
                                bool listRootWebOnly = XmlUtils.GetNodeAttrBool(listNode.NextSibling, "RootWebOnly", false);
                                string listUrl = XmlUtils.GetNodeAttrStr(listNode.NextSibling, "Url");


                                // Instances without a Title are ignored before any feature lookup
                                // or schema loading.
                                if (string.IsNullOrEmpty(listTitle))
                                    continue;

                                // Only process those Features that are provisioned during the site creation
                                Guid guidListFeatureId = Utils.IsGuid(listFeatureId) ? new Guid(listFeatureId) : Guid.Empty;
                                // A missing or non-GUID FeatureId turns into Guid.Empty. Such
                                // instances are later built from the node itself, not from a
                                // loaded feature.
                                Feature listFeature = base.FeatureManager.GetFeature(lcid, guidListFeatureId);

                                // A title without the "TzDeployer_" prefix is routed to list
                                // configurations (customListTemplateFeatureState). A prefixed
                                // title is routed to the list templates in ltcollection.
                                var isHiddenList = !listTitle.StartsWith("TzDeployer_");

                                try
                                {
                                    if (isHiddenList)
                                    {
                                        // CustomSchema is resolved relative to the folder that
                                        // holds the feature manifest. It is loaded only when the
                                        // attribute is non-empty.
                                        var customSchemaPath = XmlUtils.GetNodeAttrStr(listNode.NextSibling, "CustomSchema");
                                        var customSchemeDocFilePath = Path.Combine(Directory.GetParent(siteFeatureManifestPath).FullName, customSchemaPath);
                                        TemplateListConfiguration listConfiguration;

                                        // Read the list properties from the custom schema
                                        if (ltcollection.TryGetValue(listBaseType, out var list))
                                        {
                                            // The schema root overrides properties on the template
                                            // object already stored in ltcollection. The change is
                                            // made in place, so the entry in wt.ListTemplates
                                            // carries it too. Without a schema,
                                            // SetTemplateProperties receives null.
                                            if (!string.IsNullOrEmpty(customSchemaPath))
                                            {
                                                var tmpDoc = new XmlDocument();
                                                tmpDoc.Load(customSchemeDocFilePath);
                                                SetTemplateProperties(tmpDoc.DocumentElement, list, true);
                                            }
                                            else
                                            {
                                                SetTemplateProperties(null, list, true);
                                            }

                                            // In this branch the configuration is named by the
                                            // stored template's Title, not by the instance title.
                                            listConfiguration = new TemplateListConfiguration(list, listUrl, list.Title, listRootWebOnly);
                                        }
                                        else
                                        {
                                            var templateFolder = Directory.GetParent(siteFeatureManifestPath).FullName;
                                            // When no template of this type was collected, the
                                            // configuration is built from the instance node
                                            // itself. The "as" cast gives null for any other
                                            // result type, and the null check below then skips it.
                                            listConfiguration = GetCustomWebListTemplate(templateFolder, listNode.NextSibling, lcid, quickLaunchEnabledLists, true) as TemplateListConfiguration;
                                        }

                                        if (listConfiguration != null)
                                        {
                                            // Keys are ServerTemplate and Title joined by an
                                            // underscore, for example "100_Documents". The first
                                            // configuration with a given key wins, and later
                                            // duplicates are dropped.
                                            if (!customListTemplateFeatureState.ContainsKey(listConfiguration.ServerTemplate + "_" + listConfiguration.Title))
                                            {
                                                customListTemplateFeatureState.Add(listConfiguration.ServerTemplate + "_" + listConfiguration.Title, listConfiguration);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Templates already collected, including those from
                                        // ONET.xml, take precedence over instances of the same
                                        // type from the feature elements.
                                        if (ltcollection.ContainsKey(listBaseType))
                                        {
                                            continue;                                        // Already having this list baseType
                                        }
                                        // Without a FeatureId, the template is built from the
                                        // instance node as a plain ListTemplate (isTemplateList
                                        // false). It is added only if its ServerTemplate is still
                                        // free.
                                        if (guidListFeatureId == Guid.Empty)
                                        {
                                            var  templateFolder = Directory.GetParent(siteFeatureManifestPath).FullName;
                                            var list = GetCustomWebListTemplate(templateFolder, listNode, lcid, quickLaunchEnabledLists, false);
                                            if (list != null)
                                            {
                                                if (!ltcollection.ContainsKey(list.ServerTemplate))
                                                {
                                                    list.IsHidden = list.IsHidden || isHiddenList;
                                                    ltcollection[list.ServerTemplate] = list;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With a FeatureId, the template comes from the
                                            // feature FeatureManager loaded for this language,
                                            // looked up by TemplateType. Only templates that
                                            // aren't hidden are added.
                                            ListTemplate list = listFeature.FeatureListTemplateHash[listBaseType];
                                            if (!list.IsHidden)
                                            {
                                                ltcollection[list.ServerTemplate] = list;
                                            }
                                        }
                                    }

                                }
                                catch (Exception exp)
                                {
                                    // Failures for one list instance are logged at SEVERE with its
                                    // feature id and title, and the loop moves on to the next
                                    // instance.
                                    Log.WriteLine(LogLevel.SEVERE, MANAGERLOG, "Failed retrieving list template (FeatureID = '{0}', Title = '{1}') of web template '{2}' for language '{3}'", guidListFeatureId, listTitle, templateName, lcid, exp);
                                }

                            }
                        }
                        else ///custom template
                        {
                            // Holds TemplateType values whose feature template was forced visible
                            // at the "tzdeployer_customlist" check. The restore step after a
                            // schema override consults it.
                            List<int> customListTemplates = new List<int>();

                            // First node contains NonFeatureSPListTemplate  - empty in case of our custom templates
                            // Second node contains NonFeatureSPListInstance - there is list instance bases on list template in the custom template. Definition is like this: 
                            //  <SPListInstance TemplateType="109" FeatureId="00bfea71-e717-4e80-aa17-d0c71b360101" Title="TzDeployer_User Information List" Description="" Url="_catalogs/users" RootWebOnly="FALSE" />
                            //  user information list is included in that scenario

                            foreach (XmlNode listNode in siteFeatureManifestElements.ChildNodes[0].ChildNodes)
                            {
                                ///  Iterate through NonFeatureSPListInstance and NonFeatureSPListTemplate and merge with lists defined in Onet.xml
                                ///  In SharePoint 2013 Workflow App, ListTemplate definations are defined in the features defintion affecting the site. These need to be merged with global templates

                                string listTitle = XmlUtils.GetNodeAttrStr(listNode, "Title");
                                string listFeatureId = XmlUtils.GetNodeAttrStr(listNode, "FeatureId");
                                int listBaseType = XmlUtils.GetNodeAttrInt(listNode, "TemplateType", -1);
                                bool listRootWebOnly = XmlUtils.GetNodeAttrBool(listNode, "RootWebOnly", false);
                                string listUrl = XmlUtils.GetNodeAttrStr(listNode, "Url");

                                if (listBaseType == 544)
                                    continue;        //Hidden List

                                if (string.IsNullOrEmpty(listTitle))
                                    continue;


                                // Only process those Features that are provisioned during the site creation
                                Guid guidListFeatureId = Utils.IsGuid(listFeatureId) ? new Guid(listFeatureId) : Guid.Empty;
                                Feature listFeature = base.FeatureManager.GetFeature(lcid, guidListFeatureId);

                                var isHiddenList = !listTitle.StartsWith("TzDeployer_");

                                try
                                {
                                    ListTemplate listTemplate;

                                    if (isHiddenList)
                                    {
                                        // For these two web template names, the unprefixed "Form
                                        // Templates" instance is left out of the list
                                        // configurations entirely.
                                        if (templateName == "SITEPAGEPUBLISHING#0" && listTitle == "Form Templates")
                                        {
                                            continue;
                                        }
                                        if (templateName == "STS#3" && listTitle == "Form Templates")  //for valid metadata restore
                                        {
                                            continue;
                                        }

                                        var customSchemaPath = XmlUtils.GetNodeAttrStr(listNode, "CustomSchema");
                                        var customSchemeDocFilePath = Path.Combine(Directory.GetParent(siteFeatureManifestPath).FullName, customSchemaPath);
                                        TemplateListConfiguration listConfiguration;

                                        // Read the list properties from the custom schema
                                        if (ltcollection.TryGetValue(listBaseType, out var list))
                                        {
                                            // In this branch the CustomSchema file is loaded
                                            // whenever a template of this type is already
                                            // collected. A load failure is caught below and logged
                                            // for this instance only.
                                            var tmpDoc = new XmlDocument();
                                            tmpDoc.Load(customSchemeDocFilePath);

                                            // This is a Hack to remember the hidden state of the list, since it will overridden in next line of code SetTemplateProperties
                                            bool hiddenList = list.IsHidden;
                                            bool hiddenList1 = list.IsHiddenList;
                                            bool enableAttachments = list.EnableAttachments;
                                            // End of Hack

                                            SetTemplateProperties(tmpDoc.DocumentElement, list, true);

                                            listConfiguration = new TemplateListConfiguration(list, listUrl, listTitle, listRootWebOnly);

                                            // Another Hack to make sure the hidden list property is not overriden
                                            if (customListTemplates.Contains(listBaseType))
                                            {
                                                list.IsHidden = hiddenList;
                                                list.IsHiddenList = hiddenList1;
                                                list.EnableAttachments = enableAttachments;
                                            }
                                            // End of Hack
                                        }
                                        else
                                        {
                                            var templateFolder = Directory.GetParent(siteFeatureManifestPath).FullName;
                                            listConfiguration = GetCustomWebListTemplate(templateFolder, listNode, lcid, quickLaunchEnabledLists, true) as TemplateListConfiguration;
                                        }

                                        if (listConfiguration != null)
                                        {
                                            if (!customListTemplateFeatureState.ContainsKey(listConfiguration.ServerTemplate + "_" + listConfiguration.Title))
                                            {
                                                customListTemplateFeatureState.Add(listConfiguration.ServerTemplate + "_" + listConfiguration.Title, listConfiguration);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (ltcollection.ContainsKey(listBaseType))
                                        {
                                            continue;                                        // Already having this list baseType
                                        }
                                        // Unlike the non-custom branch, a FeatureId that
                                        // FeatureManager has no feature for also falls back to
                                        // building the template from the node.
                                        if (guidListFeatureId == Guid.Empty || listFeature == null)
                                        {
                                            var templateFolder = Directory.GetParent(siteFeatureManifestPath).FullName;
                                            var list = GetCustomWebListTemplate(templateFolder, listNode, lcid, quickLaunchEnabledLists, false);
                                            if (list != null)
                                            {
                                                if (!ltcollection.ContainsKey(list.ServerTemplate))
                                                {
                                                    list.IsHidden = list.IsHidden || isHiddenList;
                                                    ltcollection[list.ServerTemplate] = list;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            listTemplate = listFeature.FeatureListTemplateHash[listBaseType];
                                            // The lowercase comparison matches both spellings of
                                            // the deployer custom list title. It forces the
                                            // feature's template visible with attachments enabled
                                            // and records its type for the restore step above.
                                            if (listTitle != null && (listTitle.ToLower().Equals("tzdeployer_customlist") || listTitle.ToLower().Equals("tzdeployer_custom list")))
                                            {
                                                listTemplate.IsHidden = false;
                                                listTemplate.IsHiddenList = false;
                                                listTemplate.EnableAttachments = true;
                                                customListTemplates.Add(listBaseType);
                                            }
                                            // Because the flags were just cleared for the custom
                                            // list match, that template always passes this
                                            // visibility check.
                                            if (!listTemplate.IsHidden)
                                            {
                                                ltcollection[listTemplate.ServerTemplate] = listTemplate;
                                            }
                                        }
                                    }

                                }
                                catch (Exception exp)
                                {
                                    Log.WriteLine(LogLevel.SEVERE, MANAGERLOG, "Failed retrieving list template (FeatureID = '{0}', Title = '{1}') of web template '{2}' for language '{3}'", guidListFeatureId, listTitle, templateName, lcid, exp);
                                }

                            }
                        }

                        // Set the custom List Templates and List Configurations
                        List<TemplateListConfiguration> listConfigurations = new List<TemplateListConfiguration>();
                        // Unprefixed instances end up as list configurations, while prefixed
                        // instances and ONET.xml templates make up wt.ListTemplates.
                        listConfigurations.AddRange(customListTemplateFeatureState.Values);
                        wt.SetListConfigurations(listConfigurations.ToArray());

                        // Assigned once per site definition feature. When a package has several,
                        // the collection from the last one processed replaces the earlier ones.
                        wt.ListTemplates = new ListTemplateCollection(ltcollection.Values);
                    }
                    #endregion
                }
            }
            finally
            {
                // Disposal happens whether the loop finished or threw, so the package is released
                // on every path once it was created.
                if (package != null) package.Dispose();
            }
        }
        
        /// <summary>
        /// Collects list templates from every site-scoped feature the remote service reports as
        /// activated and FeatureManager knows for this language. On any exception, it logs and
        /// returns an empty collection, discarding templates gathered so far.
        /// </summary>
        public override ListTemplateCollection GetListTemplateFromActivatedFeatures(Site partialSite, uint lcid)
        {
            var listTemplates = new ListTemplateCollection();

            try
            {
                var guids = new List<Guid>();
                // The cast requires the contents manager to be an SPS2007ContentsManager.
                // Otherwise the InvalidCastException is caught below and an empty collection is
                // returned.
                guids.AddRange(((SPS2007ContentsManager)this._manager).RemoteService.GetActivatedFeatures(partialSite.Url, TSFeatureScope.Site));
                var activatedFeatureIDsInSite = guids.ToArray();

                // With no activated features there is nothing to look up, so the feature manager
                // is not reloaded.
                if (activatedFeatureIDsInSite.Length == 0) return listTemplates;
                
                // in case some features exist in the site, we need to read the features manually from features folder
                if (this.FeatureManager.GetFeaturesCount(lcid) == 0)
                {
                    // The reload follows the same order as ReadGlobalTemplatesFromDisc: clear,
                    // load the base-type property sets, then read features. Those property sets
                    // are what GetTemplateListFromXml relies on when list XML is parsed.
                    base.FeatureManager.Clear(lcid);
                    HandleBaseTypePropertySets(lcid);
                    base.FeatureManager.ReadFeatures(lcid);
                }

                foreach (Guid featureGuid in activatedFeatureIDsInSite)
                {
                    if (this.FeatureManager.ContainsFeature(lcid, featureGuid))
                    {
                        Feature aFeature = this.FeatureManager.GetFeature(lcid, featureGuid);
                        // The templates of each matching feature are appended as they are. The
                        // same template listed by two features would appear twice.
                        if (aFeature != null && aFeature.FeatureListTemplateHash != null)
                        {
                            listTemplates.AddRange(aFeature.FeatureListTemplateHash.Values);
                        }
                    }
                }

                return listTemplates;
            }
            catch (Exception exception)
            {
                LogWriteLine("Could not get list templates from activated features for site {0}", partialSite.Url, exception);
            }
            return new ListTemplateCollection();
        }

        // Setting BaseTypepropertySets
        protected override void HandleBaseTypePropertySets(uint lcid)
        {
            // The property sets load once per manager instance. The lcid is not used, so whichever
            // language calls first fills them for all languages.
            if (this.BaseTypePropertySetsOfGlobalTemplate.Count == 0)
            {
                var cusTempDoc = new XmlDocument();
                cusTempDoc.Load(_manager._customTemplateXml);
                var templatesNode = cusTempDoc.DocumentElement?.SelectNodes("/CustomTemlate/Templates");
                string globalTemplatePath;
                if (_manager.SPType == SharePointType.SP2016 || 
                    _manager.SPType == SharePointType.SP2013)
                {
                    // This uses the same Templates element choice as ReadGlobalTemplatesFromDisc,
                    // so both read from one template root.
                    globalTemplatePath = XmlUtils.GetNodeAttrStr(templatesNode.Item(1), "path");
                }
                else
                {
                    globalTemplatePath = XmlUtils.GetNodeAttrStr(templatesNode.Item(0), "path");
                }

                if (!Path.IsPathRooted(globalTemplatePath))
                    globalTemplatePath = Path.Combine(Utils.GetExeFilePath(), globalTemplatePath);

                // The global ONET.XML sits under TEMPLATE\GLOBAL in that root. Load errors are not
                // caught here and propagate to the caller.
                var onetFilePath =
                    $"{globalTemplatePath}\\TEMPLATE\\GLOBAL\\ONET.XML";
                var doc = new XmlDocument();
                doc.Load(onetFilePath);
                 
                // The result maps each base type to a field-name-to-element dictionary.
                // GetTemplateListFromXml copies that dictionary before overlaying list-specific
                // fields.
                BaseTypePropertySetsOfGlobalTemplate = GetBaseTypePropertySets(doc);
            }
        }
        
        /// <summary>
        /// Builds a list template from a list schema node. It starts from the global field defaults
        /// for the node's BaseType and overlays the node's own fields. It returns null for
        /// HiddenList, for URLs in Constants.ListsWeIgnore, or when the field query yields no node
        /// list.
        /// </summary>
        protected override ListTemplate GetTemplateListFromXml(uint lcid, string sType, XmlNode listNode, 
            List<string> quickLaunchEnabledLists, bool isTemplateList)
        {
            bool hiddenList = ResourceReader.GetNodeAttrBool(listNode, "HiddenList", false);

            if (hiddenList)
                return null;

            string title = ResourceReader.GetNodeAttr(listNode, "Title");
            string url = ResourceReader.GetNodeAttr(listNode, "Url");

            if (Array.IndexOf(Constants.ListsWeIgnore, url) != -1)
                return null;

            string rootWebOnly = ResourceReader.GetNodeAttr(listNode, "RootWebOnly");
            string dispName = ResourceReader.GetNodeAttr(listNode, "DisplayName");
            // Boolean.Parse accepts only "true" or "false", in any case. A value like "1" throws
            // FormatException out of this method.
            bool listRootWebOnly = rootWebOnly != null && Boolean.Parse(rootWebOnly);
            
            // BaseType selects the global field defaults at the dictionary lookup below. It is
            // also cast to SPBaseType at the end, unless ServerTemplate is 108.
            int baseType = ResourceReader.GetNodeAttrInt(listNode, "BaseType", -1);
            string forceChkout = ResourceReader.GetNodeAttr(listNode, "ForceCheckout");
            
            bool moderatedList = XmlUtils.GetNodeAttrBool(listNode, "ModeratedList", false);
            // ModerationType is read as a boolean, and either attribute being true turns on
            // moderation after SetTemplateProperties has run.
            bool moderatedType = XmlUtils.GetNodeAttrBool(listNode, "ModerationType", false);

            bool listForceChkout = forceChkout != null && Boolean.Parse(forceChkout);

            // sType must be numeric. For example, "101" gives ServerTemplate 101, while a
            // non-numeric value throws FormatException.
            int serverTemplate = int.Parse(sType);

            // 1. will be a different namespace if it was custom template (e.g. sln)
            XmlNamespaceManager nsmgr = null;
            // If the document root declares a default xmlns, the queries use an "sln" prefix bound
            // to it. Unprefixed names in XPath 1.0 match only elements with no namespace, so they
            // would find nothing in such documents.
            string nodeNamespace = XmlUtils.GetNodeAttrStr(listNode.OwnerDocument.DocumentElement, "xmlns");
            if (!string.IsNullOrEmpty(nodeNamespace))
            {
                nsmgr = new XmlNamespaceManager(listNode.OwnerDocument.NameTable);
                nsmgr.AddNamespace("sln", nodeNamespace);
            }
            
            // Gets the field nodes in list.xml, back it with the data from Global Property Set
            // overwrite where the node is specificly defined in list.xml
            var listFieldDictionary = new Dictionary<string, XmlElement>(BaseTypePropertySetsOfGlobalTemplate[baseType]);
            XmlNodeList fieldNodes = nsmgr != null ? 
                listNode.SelectNodes("sln:MetaData/sln:Fields/*[local-name()='Field']", nsmgr) :
                listNode.SelectNodes("MetaData/Fields/*[local-name()='Field']");
            if (fieldNodes == null)
            {
                LogWriteLine("GetTemplateListFromXml - Invalid Field Node!");
                return null;
            }
            if (fieldNodes.Count > 0)
            {
                // Iterate through custom List field nodes then update the corresponding filed node in BaseTypePropertySetsOfGlobalTemplate
                foreach (XmlNode fieldNode in fieldNodes)
                {
                    string nodeName = ResourceReader.GetNodeAttr(fieldNode, "Name");
                    if (nodeName != null)
                    {
                        // Deep copy field node to manupulate
                        XmlElement field;
                        // A known field name gets a deep clone of the global element with every
                        // attribute of the list field written over it. An unknown name, such as a
                        // field that exists only in this schema, is added as the list's own
                        // element.
                        if (listFieldDictionary.TryGetValue(nodeName, out field))
                        {
                            // override properties
                            field = (XmlElement)field.CloneNode(true);
                            foreach (XmlAttribute att in fieldNode.Attributes)
                            {
                                field.SetAttribute(att.Name, att.Value);
                            }

                            // overwrite CHOICE and DEFAULT
                            if (fieldNode["CHOICES"] != null)
                            {
                                var child = field.OwnerDocument.ImportNode(fieldNode["CHOICES"].CloneNode(true), true);
                                field.AppendChild(child);
                            }
                            if (fieldNode["Default"] != null)
                            {
                                var child = field.OwnerDocument.ImportNode(fieldNode["Default"].CloneNode(true), true);
                                field.AppendChild(child);
                            }

                            // The clone replaces the global element only in this list's copy, so
                            // the original stays untouched for other lists.
                            listFieldDictionary[nodeName] = field;
                        }
                        else
                        {
                            listFieldDictionary[nodeName] = fieldNode as XmlElement;

                        }
                    }
                }
            }

            // Every field element is converted to a property, and fields that FieldNodeToProperty
            // turns into null are dropped.
            var propertyCollection = new PropertyCollection(listFieldDictionary.Values.Select((fieldNode) => FieldNodeToProperty(fieldNode, lcid, true)).Where(prop => prop != null));


            // isTemplateList chooses TemplateListConfiguration, used for list configurations, over
            // a plain ListTemplate, with the same constructor arguments.
            ListTemplate template = isTemplateList ? 
                new TemplateListConfiguration(title, url, serverTemplate, listRootWebOnly, listForceChkout, propertyCollection) :
                new ListTemplate(title, url, serverTemplate, listRootWebOnly, listForceChkout, propertyCollection);


            // Set the featureId
            string strFeatureId = ResourceReader.GetNodeAttr(listNode, "FeatureId", null);
            // FeatureId is set only when the attribute holds a GUID. Otherwise the template keeps
            // its default value.
            if (!String.IsNullOrEmpty(strFeatureId) && Utils.IsGuid(strFeatureId))
                template.FeatureId = new Guid(strFeatureId);


            // Sets the content types for list template
            // Continue despite invalid content type

            XmlNodeList contentTypeNodes = nsmgr != null ? 
                listNode.SelectNodes("sln:MetaData/sln:ContentTypes/*[local-name()='ContentType']", nsmgr) :
                listNode.SelectNodes("//List/MetaData/ContentTypes/*[local-name()='ContentType']");

            if (contentTypeNodes != null)
            {
                // Update content type property collection
                Property contentTypeProperty = propertyCollection.GetPropertyByName("ContentType");
                // Choices are filled only when a ContentType property exists and has none yet. The
                // "TzDeployer_" prefix is stripped from names, so "TzDeployer_Document" becomes
                // "Document".
                if (contentTypeProperty != null && contentTypeProperty.Choices == null)
                {
                    List<string> contentTypes = new List<string>();
                    foreach (XmlNode ctNode in contentTypeNodes)
                    {
                        string ctName = SPSUtils.GetNodeAttr(ctNode, "Name");
                        ctName = ctName.Replace("TzDeployer_", string.Empty);
                        contentTypes.Add(ctName);
                    }

                    if (contentTypes.Count > 0)
                        contentTypeProperty.Choices = contentTypes.ToArray();
                }

            }
            
            // An empty or missing DisplayName falls back to the Title attribute.
            dispName = string.IsNullOrEmpty(dispName) ? title : dispName;

            template.DisplayName = dispName;

            // SetTemplateProperties runs before the moderation, base type, quick launch and hidden
            // settings below. Those values take precedence over anything it sets from the node.
            SetTemplateProperties(listNode, template, true);
            
            if (moderatedList || moderatedType)
                template.EnableModeration = true;
            

            // ServerTemplate 108 always gets SPBaseType.DiscussionBoard, whatever the BaseType
            // attribute says.
            if (serverTemplate == 108)
                template.BaseType = SPBaseType.DiscussionBoard;
            else template.BaseType = (SPBaseType)baseType;

            // The match against the quick launch lists is exact and case-sensitive on the list
            // title, and it sets both quick launch flags.
            if (quickLaunchEnabledLists != null && quickLaunchEnabledLists.Contains(title))
                template.EnableQuickLaunch = template.OnQuickLaunch = true;

            // hiddenList is false here because a true value already returned null, so both hidden
            // flags end up false.
            template.IsHidden = template.IsHiddenList = hiddenList;
            // Convert.ToInt32 throws OverflowException for an lcid above int.MaxValue.
            template.Language = Convert.ToInt32(lcid);

            return template;
        }
        
        /// <summary>
        /// Loads BASE.XML from the chosen template root and caches it per lcid. The path doesn't
        /// depend on lcid, so each language caches its own loaded copy of the same file. An entry
        /// counts as a cache hit only when its OuterXml is non-empty.
        /// </summary>
        public override XmlDocument GetBaseTemplateXml(uint lcid)
        {
            try
            {
                // Just retrieve from Cache if prsent
                XmlDocument res;
                if (_baseTemplateXmlCache.TryGetValue(lcid, out res)
                    && res.OuterXml.Length > 0)
                {
                    return res;
                }

                XmlDocument cusTempDoc = new XmlDocument();
                cusTempDoc.Load(_manager._customTemplateXml); 
                XmlNodeList templatesNode = cusTempDoc.DocumentElement.SelectNodes("/CustomTemlate/Templates");
                string baseFilePath;
                if (_manager.SPType == SharePointType.SP2016 || _manager.SPType == SharePointType.SP2013)
                {
                    baseFilePath = XmlUtils.GetNodeAttrStr(templatesNode.Item(1), "path");
                }
                else
                {
                    baseFilePath = XmlUtils.GetNodeAttrStr(templatesNode.Item(0), "path");
                }
                


                // This is for those scenarios where we have a custom template with path to it customized
                baseFilePath = Path.Combine(baseFilePath, "TEMPLATE\\XML\\BASE.XML");

                if (!Path.IsPathRooted(baseFilePath))
                    baseFilePath = Path.Combine(Talnelio.Common.Utils.GetExeFilePath(), baseFilePath);

                
                XmlDocument doc = new XmlDocument();
                doc.Load(baseFilePath);
                // The document is cached only after a successful load, so a failed load is retried
                // on the next call.
                _baseTemplateXmlCache[lcid] = doc;  // Cache the result

                return doc;
            }
            catch (Exception ex)
            {
                // Every failure, including a missing file or a bad Templates element, is rethrown
                // as SPS2003HandlerException with the lcid in the message.
                throw new SPS2003HandlerException("Failed to get the Base Template Xml (BASE.XML) for language '{0}'", lcid, ex);
            }
        }
        
        /// <summary>
        /// featureId and lcid are not used, and the answer depends only on the two numbers. For
        /// example, base type 1 with template 119 gives false, base type 1 with template 101 gives
        /// true, and base type 3 gives false for any template.
        /// </summary>
        protected override bool DoesListTemplateAllowFolderCreation(Guid featureId, int baseType, int templateType, uint lcid)
        {
            if (baseType == 1)
                return (templateType != 119);   //wiki does not permit folders

            if (baseType == 3 || baseType == 4)
                return false;

            if (templateType == 432)
                return false; // Group

            switch (templateType)
            {
                case 111:   // public surveys do not permit folders
                case 113:   // public meeting log list does not permit folders
                case 114:   // Public workflow access
                case 112:   // Site categories list
                case 119:   // Wiki page library
                case 102:   // Meetings lists
                    return false;
            }

            return true;
        }
        
        /// <summary>
        /// The lcid is not used. A remote failure is logged and yields an empty list, so callers
        /// can't tell a failure from a site with no activated features.
        /// </summary>
        public override List<Guid> GetActiveGuidLists(Site site, uint lcid)
        {
            var featureIDsInSite = new List<Guid>();

            try
            {
                featureIDsInSite.AddRange(SharePointApiHandler.GetActivatedFeatures(site.Url));
            }
            catch (Exception ex)
            {
                SPSTemplateManager.LogWriteLine("Could not get GUID of activated features for site {0}", site.Url, ex);
            }
            return featureIDsInSite;
        }

        /// <summary>
        /// GetSiteRSTemplates logs and rethrows. This wrapper turns any failure into the shared
        /// empty Template array, so callers never see the exception.
        /// </summary>
        public override IEnumerable<Template> GetSiteTemplates(string siteUrl, uint lcid)
        {
            try
            {
                return Common.SPS2003Handler.SPS2007TemplateManager.ConvertRSTemplatesToTemplates
                    (GetSiteRSTemplates(siteUrl, lcid));
            }
            catch (Exception ex)
            {
                SPSTemplateManager.LogWriteLine("Failed getting site templates.", ex);
                return Collection.EmptyArray<Template>.Instance;
            }
        }
        /// <summary>
        /// Delegates directly to the API handler with no error handling, so its exceptions reach
        /// the caller.
        /// </summary>
        public override SPWebTemplateCollection GetSiteCustomWebTemplates(Site site, uint lcid)
        {
            return SharePointApiHandler.GetSiteCustomWebTemplates(site, lcid);
        }
        /// <summary>
        /// Calls the sites web service for the language's templates. It copies each result onto a
        /// new RSTemplate through reflected property lists of both types, and logs and rethrows any
        /// failure.
        /// </summary>
        public List<RSTemplate> GetSiteRSTemplates(string siteUrl, uint lcid)
        {
            try
            {
                SPS2007Template[] templates;
                uint hResult = new SPS2007Sites(siteUrl, true).GetSiteTemplates(lcid, out templates);
                // A non-zero result code is treated as failure and thrown. The catch below logs it
                // before rethrowing.
                if (hResult != 0)
                {
                    throw new SPS2003HandlerException("WbService call to GetSiteTemplates failed wiht error code {0}", hResult);
                }

                List<RSTemplate> siteTemplates = new List<RSTemplate>();
                foreach (SPS2007Template template in templates)
                {
                    RSTemplate rsTemplate = new RSTemplate();

                    // The copy is driven by both types' reflected public property lists, one new
                    // RSTemplate per service template.
                    PropertyHandler.SetProperties(typeof(SPS2007Template).GetProperties(), typeof(RSTemplate).GetProperties(), template, rsTemplate);

                    siteTemplates.Add(rsTemplate);
                }

                return siteTemplates;
            }
            catch (Exception ex)
            {
                Log.WriteLine("SPRemoteHandler", "Failed to get site templates for site '{0}'", siteUrl, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Downloads the custom template file from its URL. A failure is logged as a warning and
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
                base.WriteLogERWarning("Failed to get the file for Custom template '{0}'", templateUrl, ex);
            }
            return null;
        }
    }
}
