using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Talnelio.Common.CabHandler;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.SPS2007Handler;
using Talnelio.Common.SPWebServicesHelper.SPS2003SitesWs;

namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// The template manager of a SharePoint 2007 server reached through the remote deployer service:
    /// the site templates of a site, the features activated on it and the list templates they define,
    /// list templates and fields read from schema XML. The 2010 and remote managers derive from it and
    /// read global and custom templates from solution packages.
    /// </summary>
    public class SPS2007TemplateManager : SPSTemplateManager
    {
        protected readonly SPSContentsManagerBase _manager;

        /// <summary>BASE.XML per language, read once.</summary>
        protected readonly Dictionary<uint, XmlDocument> _baseTemplateXmlCache = new Dictionary<uint, XmlDocument>();

        /// <summary>The fields of each base type (list base type, then field name) of the global template.</summary>
        protected Dictionary<int, Dictionary<string, XmlElement>> BaseTypePropertySetsOfGlobalTemplate = new Dictionary<int, Dictionary<string, XmlElement>>();

        public SPS2007TemplateManager(SPSContentsManagerBase manager)
        {
            _manager = manager;
        }

        protected SPSFeatureManager FeatureManager
        {
            get { return _manager.FeatureManager; }
        }

        private IRemoteDeployer RemoteService
        {
            get { return ((SPSRemoteServiceContentsManager)_manager).RemoteService; }
        }

        #region Web templates

        /// <summary>The site templates of the site, for the language.</summary>
        public virtual IEnumerable<Template> GetSiteTemplates(string siteUrl, uint lcid)
        {
            return ConvertRSTemplatesToTemplates(RemoteService.GetSiteTemplates(siteUrl, lcid));
        }

        public static Template[] ConvertRSTemplatesToTemplates(List<RSTemplate> templates)
        {
            return templates.Select(t => new Template
            {
                ID = t.Id,
                Name = t.Name,
                Title = t.Title,
                ImageUrl = t.ImageUrl,
                IsCustom = t.IsCustom,
                IsHidden = t.IsHidden,
                IsUnique = t.IsUnique,
                IsRootWebOnly = t.IsRootWebOnly,
                IsSubWebOnly = t.IsSubWebOnly
            }).ToArray();
        }

        /// <summary>The custom web templates of the site, with their lists.</summary>
        public virtual SPWebTemplateCollection GetSiteCustomWebTemplates(Site site, uint lcid)
        {
            return GetSiteTemplatesLists(GetSiteTemplates(site.Url, lcid).Where(t => t.IsCustom), site, lcid);
        }

        /// <summary>The web templates of the given site templates.</summary>
        public virtual SPWebTemplateCollection GetSiteTemplatesLists(IEnumerable<Template> wtemps, Site site, uint lcid)
        {
            var templates = new SPWebTemplateCollection();
            templates.AddRange(wtemps.Select(t => new SPWebTemplate(t.Name, t.ID, t.Title, t.ImageUrl, t.IsHidden, t.IsUnique, t.IsCustom)));
            return templates;
        }

        /// <summary>The global templates a derived manager reads from its own source; none here.</summary>
        protected virtual SPWebTemplateCollection ReadGlobalTemplatesFromDisc(uint lcid)
        {
            return new SPWebTemplateCollection(0);
        }

        protected virtual SPWebTemplateCollection GetCustomGlobalTemplates(uint lcid)
        {
            return new SPWebTemplateCollection(0);
        }

        protected virtual SPWebTemplateCollection GetCustomGlobalTemplatesFromCustomXml(uint lcid)
        {
            return new SPWebTemplateCollection(0);
        }

        /// <summary>
        /// Fills a custom web template (a template file, .stp, at a local path or a URL) with the
        /// lists its manifest holds.
        /// </summary>
        protected virtual void SetSiteCustomTemplateListTemplateAndConfig(SPWebTemplate wt, string templateName, string url, uint lcid)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                string file = url;
                if (url.StartsWith("http"))
                {
                    file = Path.Combine(folder, templateName + ".stp");
                    Directory.CreateDirectory(folder);
                    if (!SaveSiteTemplateToFile(url, file))
                        throw new SPS2003HandlerException("Failed to download the custom template file '{0}'", url);
                }

                XmlNode manifest = GetXmlNodeOfCabFile(templateName, url, folder, file);
                if (manifest == null)
                    return;
                List<string> quickLaunchEnabledLists = GetQuickLaunchEnabledListsFromSiteManifest(manifest);
                wt.SetListConfigurations(manifest.SelectNodes("//Lists/List").Cast<XmlNode>()
                    .Select(list => GetTemplateListFromXml(lcid, ListType(list), list, quickLaunchEnabledLists, true) as TemplateListConfiguration)
                    .Where(list => list != null).ToArray());
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>The names of the lists on the Quick Launch bar of a site manifest.</summary>
        protected virtual List<string> GetQuickLaunchEnabledListsFromSiteManifest(XmlNode manifest)
        {
            return manifest.SelectNodes("NavBars/NavBar/NavBarPage").Cast<XmlNode>().Select(page => GetNodeAttr(page, "Name")).ToList();
        }

        public virtual Stream GetCustomTemplateFile(string templateUrl)
        {
            using (var client = new WebClient { Credentials = _manager.NetworkConfiguration.TargetCredentials })
            {
                return new MemoryStream(client.DownloadData(templateUrl));
            }
        }

        protected bool SaveSiteTemplateToFile(string url, string fileName)
        {
            using (Stream template = GetCustomTemplateFile(url))
            {
                if (template == null)
                    return false;
                using (var file = File.Create(fileName))
                    template.CopyTo(file);
                return true;
            }
        }

        /// <summary>
        /// Gives the named template of the collection the list templates of the features associated
        /// with it.
        /// </summary>
        public override void AssignTemplateListsAndConfigurations(SPWebTemplateCollection templates, string templateName, uint lcid, bool featureBased)
        {
            SPWebTemplate wt = templates.FirstOrDefault(t => t.Name == templateName);
            IList<Guid> featureIds = FeatureManager.GetFeaturesAssociatedToTemplate(lcid, templateName);
            if (wt == null || featureIds == null)
                return;

            wt.ListTemplates = new ListTemplateCollection(featureIds.Select(id => FeatureManager.GetFeature(lcid, id))
                .Where(f => f != null).SelectMany(f => f.FeatureListTemplateHash.Values));
        }

        #endregion

        #region Features

        /// <summary>The features activated on the web and on its site collection.</summary>
        public virtual List<Guid> GetActiveGuidLists(Site site, uint lcid)
        {
            return RemoteService.GetActivatedFeatures(site.Url, TSFeatureScope.Web)
                .Concat(RemoteService.GetActivatedFeatures(site.Url, TSFeatureScope.Site)).Distinct().ToList();
        }

        /// <summary>The list templates that the features activated on the site define.</summary>
        public virtual ListTemplateCollection GetListTemplateFromActivatedFeatures(Site partialSite, uint lcid)
        {
            return new ListTemplateCollection(GetActiveGuidLists(partialSite, lcid).Select(id => FeatureManager.GetFeature(lcid, id))
                .Where(f => f != null && f.FeatureListTemplateHash != null).SelectMany(f => f.FeatureListTemplateHash.Values));
        }

        /// <summary>A feature's list template as the remote deployer service sends it.</summary>
        public ListTemplate ConvertRSListTemplateToListTemplate(RSListTemplate template)
        {
            var fields = new XmlDocument();
            fields.LoadXml("<Fields>" + template.FieldsXml + "</Fields>");
            var properties = new PropertyCollection(fields.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Select(field => FieldNodeToProperty(field, (uint)template.Language, true)).Where(p => p != null));

            return new ListTemplate(template.DisplayName, template.QuickLaunchUrl, template.ServerTemplate, template.RootWebOnly, false, properties)
            {
                DisplayName = template.DisplayName,
                Name = template.Name,
                FeatureId = template.FeatureId,
                BaseType = (SPBaseType)template.BaseType,
                IsHidden = template.IsHidden,
                IsHiddenList = template.IsHiddenList,
                IsUnique = template.IsUnique,
                Language = template.Language,
                EnableQuickLaunch = template.EnableQuickLaunch,
                OnQuickLaunch = template.EnableQuickLaunch,
                ServerTemplateCanCreateFolders = template.AllowFolderCreation
            };
        }

        /// <summary>
        /// Sets the Quick Launch choice of each list template that a feature defines as the feature's
        /// template has it.
        /// </summary>
        public override void HandleQuickLaunch(uint lcid, ListTemplateCollection listTemplates, SPSFeatureManager featureManager)
        {
            foreach (ListTemplate template in listTemplates)
            {
                Feature feature = template.FeatureId == Guid.Empty ? null : featureManager.GetFeature(lcid, template.FeatureId);
                if (feature != null && feature.FeatureListTemplateHash.TryGetValue(template.ServerTemplate, out ListTemplate featureTemplate))
                    template.EnableQuickLaunch = template.OnQuickLaunch = featureTemplate.OnQuickLaunch;
            }
        }

        #endregion

        #region List templates

        /// <summary>BASE.XML of the server, for the language.</summary>
        public virtual XmlDocument GetBaseTemplateXml(uint lcid)
        {
            if (!_baseTemplateXmlCache.TryGetValue(lcid, out XmlDocument doc))
            {
                doc = new XmlDocument();
                doc.LoadXml(CompressorHelper.DecompressString(RemoteService.GetTemplateBaseXml(lcid)));
                _baseTemplateXmlCache[lcid] = doc;
            }
            return doc;
        }

        protected virtual void HandleBaseTypePropertySets(uint lcid)
        {
            if (BaseTypePropertySetsOfGlobalTemplate.Count == 0)
                BaseTypePropertySetsOfGlobalTemplate = GetBaseTypePropertySets(GetBaseTemplateXml(lcid));
        }

        /// <summary>The fields of each BaseType element of the document, by the base type's number.</summary>
        protected static Dictionary<int, Dictionary<string, XmlElement>> GetBaseTypePropertySets(XmlDocument doc)
        {
            var sets = new Dictionary<int, Dictionary<string, XmlElement>>();
            foreach (XmlNode baseType in doc.SelectNodes("//*[local-name()='BaseTypes']/*[local-name()='BaseType']"))
            {
                var fields = new Dictionary<string, XmlElement>();
                foreach (XmlElement field in baseType.SelectNodes("*[local-name()='MetaData']/*[local-name()='Fields']/*[local-name()='Field']"))
                    fields[GetNodeAttr(field, "Name")] = field;
                sets[ResourceReader.GetNodeAttrInt(baseType, "Type", -1)] = fields;
            }
            return sets;
        }

        /// <summary>A list template of a site definition: its ListTemplate element and its schema.</summary>
        protected ListTemplate GetListTemplateFromXml(XmlNode listTemplateNode, XmlDocument schemaDoc, uint lcid)
        {
            ListTemplate template = GetTemplateListFromXml(lcid, GetNodeAttr(listTemplateNode, "Type"), schemaDoc.DocumentElement, null, false);
            if (template != null)
            {
                template.DisplayName = GetNodeAttr(listTemplateNode, "DisplayName") ?? template.DisplayName;
                template.IsHidden = ResourceReader.GetNodeAttrBool(listTemplateNode, "Hidden", false);
                SetTemplateProperties(listTemplateNode, template, true);
            }
            return template;
        }

        /// <summary>
        /// A list template (or, for a template's list, its configuration) from a List element: its
        /// fields are the base type's, then the list's own.
        /// </summary>
        protected virtual ListTemplate GetTemplateListFromXml(uint lcid, string sType, XmlNode listNode, List<string> quickLaunchEnabledLists, bool isTemplateList)
        {
            if (ResourceReader.GetNodeAttrBool(listNode, "HiddenList", false))
                return null;

            string title = GetNodeAttr(listNode, "Title");
            string url = GetNodeAttr(listNode, "Url");
            int baseType = ResourceReader.GetNodeAttrInt(listNode, "BaseType", 0);
            var fields = BaseTypePropertySetsOfGlobalTemplate.TryGetValue(baseType, out var baseFields)
                ? new Dictionary<string, XmlElement>(baseFields) : new Dictionary<string, XmlElement>();
            foreach (XmlElement field in listNode.SelectNodes("*[local-name()='MetaData']/*[local-name()='Fields']/*[local-name()='Field']"))
                fields[GetNodeAttr(field, "Name") ?? string.Empty] = field;
            var properties = new PropertyCollection(fields.Values.Select(field => FieldNodeToProperty(field, lcid, true)).Where(p => p != null));

            bool rootWebOnly = ResourceReader.GetNodeAttrBool(listNode, "RootWebOnly", false);
            bool forceCheckout = ResourceReader.GetNodeAttrBool(listNode, "ForceCheckout", false);
            int type = int.Parse(sType);
            ListTemplate template = isTemplateList
                ? new TemplateListConfiguration(title, url, type, rootWebOnly, forceCheckout, properties)
                : new ListTemplate(title, url, type, rootWebOnly, forceCheckout, properties);
            template.DisplayName = GetNodeAttr(listNode, "DisplayName") ?? title;
            template.BaseType = (SPBaseType)baseType;
            template.Language = (int)lcid;
            SetTemplateProperties(listNode, template, true);
            if (quickLaunchEnabledLists != null && quickLaunchEnabledLists.Contains(title))
                template.EnableQuickLaunch = template.OnQuickLaunch = true;
            return template;
        }

        /// <summary>
        /// Reads the template's flags (OnQuickLaunch, VersioningEnabled, ...) from its element, when
        /// there is one, and, when asked, takes its Quick Launch flag as the list's.
        /// </summary>
        protected void SetTemplateProperties(XmlNode listNode, ListTemplate template, bool setQuickLaunch)
        {
            if (listNode != null)
                template.FillPropertiesFromXml(listNode);
            if (setQuickLaunch)
                template.EnableQuickLaunch = template.OnQuickLaunch;
        }

        /// <summary>
        /// The manifest of a template file (.stp, a cabinet) saved at cabFileName, extracted into
        /// tempPath; null when it holds none.
        /// </summary>
        public override XmlNode GetXmlNodeOfCabFile(string fileName, string fileUrl, string tempPath, string cabFileName)
        {
            CabFileExtractor.ExtractFilesUsingCabInfo(cabFileName, tempPath);
            string manifest = Path.Combine(tempPath, "manifest.xml");
            if (!File.Exists(manifest))
            {
                LogWriteLine("No manifest.xml in the template file '{0}'", fileUrl);
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(manifest);
            return doc.DocumentElement;
        }

        /// <summary>The list template a list template file's manifest describes.</summary>
        public override ListTemplate BuildListTemplateFromCabFile(Site site, uint lcid, string fileUrl, string templateTitle, XmlNode schemaNode)
        {
            XmlNode list = schemaNode.SelectSingleNode("//*[local-name()='List']");
            if (list == null)
                return null;
            ListTemplate template = GetTemplateListFromXml(lcid, ListType(list), list, null, false);
            if (template != null)
            {
                template.Title = template.DisplayName = templateTitle;
                template.ParentSite = site;
            }
            return template;
        }

        /// <summary>The list template type of a List element of a template file's manifest.</summary>
        private static string ListType(XmlNode list)
        {
            return GetNodeAttr(list, "ServerTemplate") ?? GetNodeAttr(list, "Type");
        }

        #endregion

        #region Fields

        public override object FieldNodeToField(XmlNode fieldNode, uint lcid, bool fromFeature)
        {
            return new Field(fieldNode);
        }

        protected Property FieldNodeToProperty(XmlNode fieldNode, uint lcid, bool isFromTemplate)
        {
            return FieldNodeToProperty(fieldNode, new Property { Name = GetNodeAttr(fieldNode, "Name") }, lcid, isFromTemplate, null);
        }

        /// <summary>
        /// The property a Field element describes; null for a field without a type or named by a
        /// resource that is not resolved.
        /// </summary>
        public override Property FieldNodeToProperty(XmlNode fieldNode, Property property, uint lcid, bool isFromTemplate, string siteUrl)
        {
            if (GetNodeAttr(fieldNode, "Type") == null || ResourceReader.IsResourceString(property.Name))
                return null;

            property.Type = SPSUtils.GetPropertyType(fieldNode);
            property.DisplayName = GetNodeAttr(fieldNode, "DisplayName") ?? property.Name;
            property.Description = GetNodeAttr(fieldNode, "Description");
            property.Group = GetNodeAttr(fieldNode, "Group") ?? property.Group;
            property.ReadOnly = ResourceReader.GetNodeAttrBool(fieldNode, "ReadOnly", false);
            property.Hidden = ResourceReader.GetNodeAttrBool(fieldNode, "Hidden", false);
            property.Required = ResourceReader.GetNodeAttrBool(fieldNode, "Required", false);
            property.FillInChoice = ResourceReader.GetNodeAttrBool(fieldNode, "FillInChoice", false);
            property.Sealed = ResourceReader.GetNodeAttrBool(fieldNode, "Sealed", false);
            property.FromBaseType = ResourceReader.GetNodeAttrBool(fieldNode, "FromBaseType", false);
            property.BuiltIn = property.FromBaseType || property.Sealed || property.Type == PropertyType.Computed;
            property.ColName = GetNodeAttr(fieldNode, "ColName");
            property.MaxLength = GetNodeAttr(fieldNode, "MaxLength");
            string id = GetNodeAttr(fieldNode, "ID");
            if (Utils.IsGuid(id))
                property.Id = new Guid(id);

            XmlNodeList choices = fieldNode.SelectNodes("*[local-name()='CHOICES']/*[local-name()='CHOICE']");
            if (choices.Count > 0)
                property.Choices = choices.Cast<XmlNode>().Select(choice => choice.InnerText).ToArray();
            property.ExtraAttributes = fieldNode.OuterXml;
            return property;
        }

        #endregion

        #region Logging

        protected static string GetNodeAttr(XmlNode node, string attrName)
        {
            return ResourceReader.GetNodeAttr(node, attrName);
        }

        protected static void LogWriteLine(string messageFormat, params object[] args)
        {
            Log.WriteLineToLogFile(MANAGERLOG, messageFormat, args);
        }

        /// <summary>Writes the message to the log and to the manager's execution report.</summary>
        protected void WriteLogER(string messageFormat, params object[] args)
        {
            WriteLogER(ExecutionReportEntryType.Info, messageFormat, args);
        }

        protected void WriteLogERWarning(string messageFormat, params object[] args)
        {
            WriteLogER(ExecutionReportEntryType.Warning, messageFormat, args);
        }

        protected void WriteLogERError(string messageFormat, params object[] args)
        {
            WriteLogER(ExecutionReportEntryType.Error, messageFormat, args);
        }

        private void WriteLogER(ExecutionReportEntryType type, string messageFormat, object[] args)
        {
            LogWriteLine(messageFormat, args);
            _manager.ExecutionReport?.AddEntry(type, messageFormat, args);
        }

        #endregion
    }
}
