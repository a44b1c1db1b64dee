/*
 * Builds the per-LCID feature set by reading a custom template XML file, opening each WSP package
 * it lists for that LCID, and collecting the site and web features declared in each site
 * definition's ONet.xml. List instances titled with the "TzDeployer_" prefix attach list templates
 * to those features through the template manager, and content type elements are passed to
 * ProcessFeatureContentTypeElement. Features are stored in the inherited FeatureSet through
 * AddFeature, and a copy is then put in the Enterprise Library cache under a key per LCID. Later
 * calls for that LCID restore from the cache without reading any files.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Practices.EnterpriseLibrary.Caching;
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;

#endregion

namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    ///     Feature manager that reads features from the custom templates.
    /// </summary>
    public class SPRemoteFeatureManager : SPSFeatureManager
    {
        #region constructor

        /// <summary>
        /// Only forwards the contents manager to the base class; the Manager members used in
        /// ReadFeatures are reached through the base class.
        /// </summary>
        public SPRemoteFeatureManager(SPSContentsManagerBase manager) :
            base(manager)
        {
        }

        #endregion

        /// <summary>
        /// Retrieves and caches the features from the custom template in the corresponding LCID feature set
        /// </summary>
        public override void ReadFeatures(uint lcid)
        {
            // Try and restore features from the cache
            var key = $"FeatureCache_{lcid}";
            // The cache manager comes from the configured default, so entries persist across calls
            // and across instances that share it.
            var cachemgr = CacheFactory.GetCacheManager();
            if (cachemgr.Contains(key))
            {
                // A value under this key that is not a Dictionary<Guid, Feature> becomes null
                // here, and the Dictionary copy constructor on the next line then throws
                // ArgumentNullException.
                var cacheditems = cachemgr.GetData(key) as Dictionary<Guid, Feature>;
                // Restores into a new dictionary, so features added to FeatureSet later do not
                // change the dictionary held by the cache.
                FeatureSet[lcid] = new Dictionary<Guid, Feature>(cacheditems);
                return;
            }

            // Returning here skips the caching at the end, so the next call for the same LCID
            // tries the file again.
            if (!File.Exists(Manager._customTemplateXml))
            {
                base.WriteLogER("Could not find CustomTemplateXml file at path '{0}'", Manager._customTemplateXml);
                return;
            }

            var doc = new XmlDocument();
            doc.Load(Manager._customTemplateXml);

            if (doc.DocumentElement == null)
            {
                base.WriteLogER("Invalid XML in CustomTemplateXml file at '{0}'", Manager._customTemplateXml);
                return;
            }

            // The path is used exactly as written. The type check below picks the second matching
            // Templates element for Foundation 2013 and 2016 and the first one for every other
            // type.
            var templateNodes = doc.DocumentElement.SelectNodes("/CustomTemlate/Templates");
            string basePath;
            XmlNodeList nodeList;
            if (Manager.SPType == SharePointType.SPFoundation2013 || Manager.SPType == SharePointType.SPF2016)
            {
                basePath = XmlUtils.GetNodeAttrStr(templateNodes.Item(1), "path");
                // Matches templates whose lcid attribute contains a comma followed by the LCID.
                // For example, lcid=",1033,1031" is selected for both 1033 and 1031.
                nodeList = templateNodes.Item(1).SelectNodes("Template[contains(@lcid,'," + lcid + "')]");
            }
            else
            {
                basePath = XmlUtils.GetNodeAttrStr(templateNodes.Item(0), "path");
                nodeList = templateNodes.Item(0).SelectNodes("Template[contains(@lcid,'," + lcid + "')]");
            }

            // A relative path is resolved against the executable's folder. For example,
            // "Templates" becomes that folder plus "\Templates".
            if (!Path.IsPathRooted(basePath))
            {
                basePath = Path.Combine(Utils.GetExeFilePath(), basePath);
            }

            if (!Directory.Exists(basePath))
            {
                // A missing folder throws, unlike the other failures in this method, which log and
                // return.
                throw new SPS2003HandlerException("Could not find template folder path '{0}' listed in CustomTemplateXml.", basePath);
            }

            if (nodeList == null)
            {
                 base.WriteLogER("Invalid XML (missing /Templates/Template) in CustomTemplateXml file at '{0}'", Manager._customTemplateXml);
                return;
            }

            foreach (var item in nodeList)
            {
                var wspPath = XmlUtils.GetNodeAttrStr((XmlNode)item, "path");
                // Path.Combine returns wspPath unchanged when it is already rooted; otherwise it
                // is placed under basePath.
                wspPath = Path.Combine(basePath, wspPath);

                // The using block disposes the package after all of its elements have been read.
                using (var masterWsp = new WSPPackage(wspPath))
                {
                    foreach (var siteDefinitionFeatureId in masterWsp.GetFeature(WSPElementType.SiteDefinition))
                    {
                        if (string.IsNullOrEmpty(siteDefinitionFeatureId))
                        {
                            throw new Exception(string.Format("Site definition feature not found in the custom template '{0}'", wspPath));
                        }

                        var manifest = masterWsp.LoadAsXmlDocument(siteDefinitionFeatureId);
                        var onetxml = masterWsp.LoadFeatureElementFile(siteDefinitionFeatureId, manifest, "ONet.xml");

                        // Features are collected afresh for each site definition and keyed by ID.
                        // An ID that is missing or not a GUID becomes Guid.Empty, so all such
                        // entries collapse into one.
                        var usedFeatures = new Dictionary<Guid, Feature>();

                        // Site features associated directly with the site definition ([ID]/[ID].onet.xml)
                        foreach (XmlNode siteFeatureNode in onetxml.DocumentElement.SelectNodes(@"sln:Configurations/sln:Configuration/sln:SiteFeatures/sln:Feature", masterWsp.WSPNamespaceMgr))
                        {
                            var id = Guid.Empty;
                            var guidstr = XmlUtils.GetNodeAttrStr(siteFeatureNode, "ID");
                            if (!string.IsNullOrEmpty(guidstr) && Utils.IsGuid(guidstr))
                            {
                                id = new Guid(guidstr);
                            }

                            var feature = new Feature(id, FeatureScopeEnum.Site);
                            usedFeatures[feature.FeatureId] = feature;
                        }

                        // Web features associated directly with the site definition ([ID]/[ID].onet.xml)
                        foreach (XmlNode webFeatureNode in onetxml.DocumentElement.SelectNodes(@"sln:Configurations/sln:Configuration/sln:WebFeatures/sln:Feature", masterWsp.WSPNamespaceMgr))
                        {
                            var id = Guid.Empty;
                            var guidstr = XmlUtils.GetNodeAttrStr(webFeatureNode, "ID");
                            if (!string.IsNullOrEmpty(guidstr) && Utils.IsGuid(guidstr))
                            {
                                id = new Guid(guidstr);
                            }

                            // When an ID appears under both SiteFeatures and WebFeatures, this
                            // Web-scoped entry replaces the Site-scoped one because it is written
                            // second.
                            var feature = new Feature(id, FeatureScopeEnum.Web);
                            usedFeatures[feature.FeatureId] = feature;
                        }

                        // Only the first list instance element file of the package is read.
                        var listInstFile = masterWsp.GetFeature(WSPElementType.ListInstance).FirstOrDefault();

                        // Features with a list instance file
                        if (!string.IsNullOrEmpty(listInstFile))
                        {
                            var listInstancesManifest = masterWsp.LoadAsXmlDocument(listInstFile);
                            var sXmldoc = masterWsp.LoadFeatureElementManifest(listInstFile, listInstancesManifest, "Elements.xml");

                            foreach (XmlNode listInstanceNode in sXmldoc.DocumentElement.SelectNodes("sln:ListInstance", masterWsp.WSPNamespaceMgr))
                            {
                                // Listinstances with an id that is the same as the feature id
                                var listName = XmlUtils.GetNodeAttrStr(listInstanceNode, "Title");
                                var templateType = XmlUtils.GetNodeAttrStr(listInstanceNode, "TemplateType");

                                // Only list instances whose Title starts with this prefix are
                                // turned into list templates; all others are ignored.
                                if (listName.StartsWith("TzDeployer_"))
                                {
                                    var featureId = XmlUtils.GetNodeAttrStr(listInstanceNode, "FeatureId");
                                    if (!string.IsNullOrEmpty(featureId) && Utils.IsGuid(featureId))
                                    {
                                        var id = new Guid(featureId);
                                        if (id == Guid.Empty)
                                        {
                                            continue;
                                        }

                                        // If the feature already in the set holds a template for
                                        // this numeric TemplateType, the instance is skipped. A
                                        // TemplateType that is not an integer never triggers the
                                        // skip.
                                        if (base.ContainsFeature(lcid, id))
                                        {
                                            var cachedfeature = base.GetFeature(lcid, id);
                                            var templateTypeInt = 0;
                                            if (int.TryParse(templateType, out templateTypeInt) && cachedfeature.FeatureListTemplateHash.ContainsKey(templateTypeInt))
                                            {
                                                continue;
                                            }
                                        }
                                        Feature feature;
                                        // A list instance is used only if its FeatureId matches a
                                        // feature declared in this site definition's ONet.xml.
                                        if (!usedFeatures.TryGetValue(id, out feature))
                                        {
                                            Log.WriteLine(LogLevel.WARN, this, "Failed to find associated features for list instance/template '{0}'", listName);
                                            continue;
                                        }

                                        // Prefers the instance already stored for this LCID, so
                                        // list templates from several packages build up on one
                                        // Feature object.
                                        feature = base.ContainsFeature(lcid, id) ? base.GetFeature(lcid, id) : feature;

                                        // Path for reading the list's files
                                        var parentDir = Directory.GetParent(listInstFile).FullName;

                                        // Get the list for this LCID
                                        ListTemplate list = ((SPRemoteTemplateManager)this.Manager.TemplateManager).GetCustomWebListTemplate(parentDir, listInstanceNode, lcid, null, false);
                                        // A null result means no template was built for this LCID,
                                        // and the feature is neither updated nor added.
                                        if ((object)list != null)
                                        {
                                            list.FeatureScope = feature.Scope;
                                            // The first list with a given ServerTemplate is kept;
                                            // later duplicates are only logged as warnings.
                                            if (!feature.FeatureListTemplateHash.ContainsKey(list.ServerTemplate))
                                            {
                                                feature.FeatureListTemplateHash[list.ServerTemplate] = list;
                                            }
                                            else
                                            {
                                                WriteLogERWarning("ListTemplate '{0}' with server template type '{1}' already exists in feature hash", list.Title, list.ServerTemplate);
                                            }

                                            // The feature is added to the set only the first time
                                            // it gets a list template. Features without any
                                            // template therefore never reach FeatureSet through
                                            // this loop.
                                            if (!base.ContainsFeature(lcid, id))
                                            {
                                                base.AddFeature(lcid, feature);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Features with a content types file
                        var contentTypesElementFile = masterWsp.GetFeature(WSPElementType.ContentType).FirstOrDefault();
                        // As with list instances, only the first content type element file is
                        // read, and its manifest is loaded from "ElementsContentType.xml".
                        if (!string.IsNullOrEmpty(contentTypesElementFile))
                        {
                            var contentTypesManifest = masterWsp.LoadAsXmlDocument(contentTypesElementFile);
                            var sXmldoc = masterWsp.LoadFeatureElementManifest(contentTypesElementFile, contentTypesManifest, "ElementsContentType.xml");

                            foreach (XmlNode contentTypeNode in sXmldoc.DocumentElement.SelectNodes("sln:ContentType", masterWsp.WSPNamespaceMgr))
                            {
                                var featureId = XmlUtils.GetNodeAttrStr(contentTypeNode, "FeatureId");
                                if (!string.IsNullOrEmpty(featureId) && Utils.IsGuid(featureId))
                                {
                                    var id = new Guid(featureId);
                                    // Content types with an empty ID, with an ID not declared in
                                    // ONet.xml, or with a null entry are skipped.
                                    if (id == Guid.Empty ||
                                        !usedFeatures.TryGetValue(id, out var outFeature) ||
                                        (object)outFeature == null)
                                    {
                                        continue;
                                    }

                                    // Passes the feature object from usedFeatures; this step does
                                    // not add anything to FeatureSet.
                                    ProcessFeatureContentTypeElement(outFeature, contentTypeNode);
                                }
                            }
                        }

                    }
                 }
            } // foreach (var item in nodeList)

            // Any older entry is removed first so the Add that follows replaces it instead of
            // sitting beside it.
            if (cachemgr.Contains(key))
            {
                cachemgr.Remove(key);
            }

            // Caches a copy, so later changes to FeatureSet[lcid] are not reflected in the cached
            // dictionary.
            var toadd = new Dictionary<Guid, Feature>(FeatureSet[lcid]);
            cachemgr.Add(key, toadd);
        }

        /// <summary>
        /// Features for this handler are built by ReadFeatures, so this override only logs an error
        /// and returns an empty list.
        /// </summary>
        protected override List<RSFeature> GetFeatures(uint lcid)
        {
            WriteLogER("This should not be called");
            return new List<RSFeature>();
        }

        /// <summary>
        /// Returns null, so no list template is produced through this lookup; the templates
        /// attached in ReadFeatures are stored on the features themselves.
        /// </summary>
        protected override ListTemplate GetFeatureListTemplate(Guid featId, string listName, int serverTemplate, uint lcid)
        {
            return null;
        }
    }
}
