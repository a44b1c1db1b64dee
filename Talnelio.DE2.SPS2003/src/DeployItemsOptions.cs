/*
 * Builds per-container deployment options for copying selected source items into a
 * SharePoint-style target, then derives the property and value mappings the deployment uses. The
 * constructor checks its arguments and decides whether files, structure and security can be
 * deployed. CreateOptions walks each selected item breadth-first and stores one
 * CompositeDeploymentOptions per source container, through a rule-set, SPS2003, LiveLink or
 * default branch. UpdateChildrenPropertySets then gives each option the target property set its
 * children use, and CreateMappings pairs source property sets with those sets.
 * GetValueMappingDetails reads those mappings and value mapping files, so each step depends on the
 * one before it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Talnelio.Common;
using Talnelio.Common.Collection;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.Security;
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2003Handler.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DE2.SPS2003.MetaData;
using PropertyType = Talnelio.DE2.BusinessLogic.PropertyType;
using Utils = Talnelio.Common.Utils;
using Group = Talnelio.Common.Security.Group;

namespace Talnelio.DE2.SPS2003
{
    /// <summary>
    /// Holds the options for one deployment run. Options are stored per source composite item. A
    /// non-composite item has no entry of its own and is governed by the options of the container
    /// it sits in, as GetItemsParticipatingAccordingToOptions and CreateMappings show.
    /// </summary>
    public class DeployItemsOptions
    {
        #region Value Mapping Details class

        /// <summary>
        /// One entry produced by GetValueMappingDetails for each mapped property, or for the user
        /// and group keys, whose values may need mapping. SourceValues holds the values still
        /// without a target after the suggested InitialMapping keys were removed from it.
        /// TargetValues holds the values offered on the target side.
        /// </summary>
        public class ValueMappingDetails
        {
            /// <summary>
            /// The target store's value mapping object for TargetProperty. GetValueMappingDetails
            /// may already have set its DefaultValue and EmptyValue, either from a mapping file or
            /// from the suggestion.
            /// </summary>
            public PropertyValueMapping ValueMapping { get; set; }
            public List<string> SourceValues { get; set; }
            public List<string> TargetValues { get; set; }
            public InfoItemProperty TargetProperty { get; set; }
            /// <summary>
            /// Suggested source-to-target pairs from PropertyValueMapping.SuggestValueMapping. The
            /// two reserved keys that feed DefaultValue and EmptyValue have already been removed
            /// from it.
            /// </summary>
            public IDictionary<string, string> InitialMapping { get; set; }
            public InfoItem Target { get; set; }
        }

        #endregion

        #region SiteTemplateMapping class

        /// <summary>
        /// Maps a source site template id to a target site template name, loaded from
        /// SiteTemplatesMapping elements. It then chooses a target site template from a candidate
        /// list, with or without a matching entry.
        /// </summary>
        private class SiteTemplateMapping
        {
            /// <summary>
            /// The key is the SourceId attribute text and the value is the target template Name
            /// compared in GetBestMatch. A later element with the same SourceId replaces the
            /// earlier one.
            /// </summary>
            private readonly Dictionary<string, string> _mapping = new Dictionary<string, string>();

            public SiteTemplateMapping(string filename)
            {
                // A missing file raises ArgumentException. CreateSPS2003Options catches it and
                // keeps the map null, so template choice then falls back to the first template of
                // the right language.
                if (!File.Exists(filename))
                    throw new ArgumentException();

                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                // The descendant axis accepts SiteTemplatesMapping elements nested at any depth
                // under any Mappings element, so the file layout need not be exact.
                XmlNodeList mappingNodes =
                    doc.SelectNodes("//Mappings//SiteTemplatesMappings//SiteTemplatesMapping");
                if (mappingNodes == null || mappingNodes.Count == 0)
                    return;

                foreach (XmlNode node in mappingNodes)
                {
                    // The attribute indexer yields null for an absent attribute. An element
                    // lacking SourceId or TargetId therefore makes the constructor throw, and the
                    // caller then loses the whole map, not only that element.
                    string sourceId = node.Attributes["SourceId"].Value;
                    string targetId = node.Attributes["TargetId"].Value;
                    _mapping[sourceId] = targetId;
                }
            }

            /// <summary>
            /// Chooses a target template in this order: null for an empty list, the single entry of
            /// a one-item list regardless of language, the mapped name if visible and in the wanted
            /// language, and then the heuristics. Among templates of that language (or all, when
            /// none match) it takes one named STS#1, then those with the same TemplateId (or all),
            /// ordered by fewest auto-created lists. Example: no mapping, no STS#1, and two
            /// same-language templates with id 1 holding three and one auto-created lists, with
            /// source id 1, return the second.
            /// </summary>
            public SPS2003SiteTemplate GetBestMatch(int sourceTemplateId, uint languageId,
                                                    IEnumerable<SPS2003SiteTemplate> targetTemplates)
            {
                // Count enumerates the sequence once, and the sequence is enumerated again below.
                // Each enumeration reruns the query if the argument is a lazy query.
                int conut = targetTemplates.Count();
                if (conut == 0)
                    return null;

                if (conut == 1)
                    return targetTemplates.FirstOrDefault();

                string targetName;

                // The lookup uses the decimal string of the id, so SourceId="1" matches source
                // template 1. CreateSPS2003Options passes 0 for STS#0 sites, so a SourceId of 0
                // addresses those.
                if (_mapping.TryGetValue(sourceTemplateId.ToString(), out targetName))
                {
                    foreach (SPS2003SiteTemplate siteTemplate in targetTemplates)
                    {
                        // Hidden templates and templates in another language are ignored even when
                        // their name matches the mapping. A mapping to a hidden template therefore
                        // falls through to the heuristics below.
                        if (!siteTemplate.IsHidden && siteTemplate.LanguageID == languageId &&
                            siteTemplate.Name == targetName)
                            return siteTemplate;
                    }
                }

                // Filtering by language first and falling back to the full list means a target
                // with no template in the source language still yields a result instead of null.
                IEnumerable<SPS2003SiteTemplate> templates = targetTemplates.Where(siteTemplate => siteTemplate.LanguageID == languageId);
                if (!templates.Any())
                    templates = targetTemplates;

                // Once the language filter has run, a template named STS#1 wins over any
                // TemplateId match. A source site whose id has an exact counterpart still gets
                // STS#1 if that template is in the chosen set.
                var stsSiteTemplate = templates.FirstOrDefault(t => t.Name == "STS#1");
                if (stsSiteTemplate != null)
                    return stsSiteTemplate;

                IEnumerable<SPS2003SiteTemplate> idTemplates =
                    templates.Where(
                        siteTemplate =>
                        siteTemplate.TemplateId == sourceTemplateId);
                if (!idTemplates.Any())
                    idTemplates = templates;

                // OrderBy is a stable sort. Templates with the same number of auto-created lists
                // keep the order in which the target returned them, and the first of them is
                // picked.
                idTemplates = idTemplates.OrderBy(st => st.Lists.Count(l => l.AutoCreated));

                return idTemplates.FirstOrDefault();
            }
        }

        #endregion

        #region ListTemplateMapping class

        /// <summary>
        /// Maps a source list server template number to an ordered list of target server templates,
        /// each with a PreferExisting flag, loaded from ListTemplateMapping elements. The two
        /// GetBestMatch overloads try the entries for one source in file order.
        /// </summary>
        private class ListTemplateMapping
        {
            /// <summary>
            /// One mapping target: the server template to look for, and whether an auto-created
            /// list of that template is preferred over one that is not auto-created.
            /// </summary>
            private struct ListMapping
            {
                public readonly int ServerTemplate;
                public readonly bool PreferExising;

                public ListMapping(int serverTemplate, bool preferExising)
                {
                    ServerTemplate = serverTemplate;
                    PreferExising = preferExising;
                }
            }

            /// <summary>
            /// Several elements with the same SourceServerTemplate append to one list instead of
            /// replacing each other. This lets a file give fallbacks: the first target that occurs
            /// among the candidates is used.
            /// </summary>
            private readonly Dictionary<int, List<ListMapping>> _mapping = new Dictionary<int, List<ListMapping>>();

            public ListTemplateMapping(string filename)
            {
                // As with the site template map, a missing file throws. The caller in
                // CreateSPS2003Options swallows the exception, leaving list template choice to
                // GetValidListTemplate.
                if (!File.Exists(filename))
                    throw new ArgumentException();

                var doc = new XmlDocument();
                doc.Load(filename);

                var mappingNodes = doc.SelectNodes("//Mappings//ListTemplateMappings//ListTemplateMapping");
                if (mappingNodes == null || mappingNodes.Count == 0)
                    return;

                foreach (XmlElement node in mappingNodes)
                {
                    try
                    {
                        int sourceListTemplate;
                        int targetListTemplate;
                        // Rows whose source or target attribute is missing or not an integer are
                        // skipped silently, so one malformed row does not discard the rest of the
                        // file.
                        if (!Int32.TryParse(node.GetAttribute("SourceServerTemplate"), out sourceListTemplate) ||
                            !Int32.TryParse(node.GetAttribute("TargetServerTemplate"), out targetListTemplate))
                            continue;

                        bool preferExisting;
                        // PreferExisting is optional. Any text that Boolean.TryParse rejects
                        // counts as false, which means a list that is not auto-created is
                        // preferred.
                        if (!Boolean.TryParse(node.GetAttribute("PreferExisting"), out preferExisting))
                            preferExisting = false;

                        List<ListMapping> listMapping;
                        if (!_mapping.TryGetValue(sourceListTemplate, out listMapping))
                        {
                            listMapping = new List<ListMapping>(1);
                            _mapping[sourceListTemplate] = listMapping;
                        }

                        listMapping.Add(new ListMapping(targetListTemplate, preferExisting));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            /// <summary>
            /// Walks the mapping entries for the source template in file order and stops at the
            /// first whose target type occurs among the candidate site template lists. A single
            /// candidate is returned directly. Otherwise PreferExisting picks the first
            /// auto-created candidate, its absence picks the first one that is not auto-created,
            /// and the first candidate is the last resort. The result is null when the source has
            /// no entry or no entry matches, and the callers then use GetValidListTemplate.
            /// </summary>
            public SPS2003SiteTemplateList GetBestMatch(int sourceServerTemplate,
                                                        IEnumerable<SPS2003SiteTemplateList> listTemplates)
            {
                List<ListMapping> maps;
                if (!_mapping.TryGetValue(sourceServerTemplate, out maps))
                    return null;

                foreach (ListMapping listMapping in maps)
                {
                    // The query is lazy, but Any, Count and First consume it inside this same
                    // iteration, so it is evaluated against the current listMapping.
                    IEnumerable<SPS2003SiteTemplateList> templates =
                        listTemplates.Where(template => template.Type == listMapping.ServerTemplate);
                    if (templates.Any())
                    {
                        if (templates.Count() == 1)
                            return templates.First();

                        // Example: source 101 mapped to (101, PreferExisting true), with two
                        // candidates of type 101 of which one is auto-created, returns the
                        // auto-created one. With PreferExisting false the other one is returned.
                        if (listMapping.PreferExising)
                        {
                            IEnumerable<SPS2003SiteTemplateList> enumerable =
                                templates.Where(
                                    template => template.AutoCreated);
                            if (enumerable.Any())
                                return enumerable.First();
                        }
                        else
                        {
                            IEnumerable<SPS2003SiteTemplateList> enumerable =
                                templates.Where(
                                    template => !template.AutoCreated);
                            if (enumerable.Any())
                                return enumerable.First();
                        }

                        // Reached when the preferred kind is absent, for instance PreferExisting
                        // true while no candidate is auto-created. The first candidate is then
                        // used.
                        return templates.FirstOrDefault();
                    }
                }

                // No mapping entry found a candidate of its target type, so the caller falls back
                // to its own selection.
                return null;
            }

            /// <summary>
            /// The same selection as the overload above, applied to templates of a live target
            /// site. ServerTemplate replaces Type, and IsAutomaticallyCreated replaces AutoCreated.
            /// </summary>
            public SPS2003ListTemplate GetBestMatch(int sourceServerTemplate, IEnumerable<SPS2003ListTemplate> listTemplates)
            {
                List<ListMapping> maps;
                if (!_mapping.TryGetValue(sourceServerTemplate, out maps))
                    return null;

                foreach (ListMapping listMapping in maps)
                {
                    IEnumerable<SPS2003ListTemplate> templates =
                        listTemplates.Where(template => template.ServerTemplate == listMapping.ServerTemplate);
                    if (templates.Any())
                    {
                        if (templates.Count() == 1)
                            return templates.First();

                        if (listMapping.PreferExising)
                        {
                            IEnumerable<SPS2003ListTemplate> enumerable =
                                templates.Where(
                                    template => template.IsAutomaticallyCreated);
                            if (enumerable.Any())
                                return enumerable.First();
                        }
                        else
                        {
                            IEnumerable<SPS2003ListTemplate> enumerable =
                                templates.Where(
                                    template => !template.IsAutomaticallyCreated);
                            if (enumerable.Any())
                                return enumerable.First();
                        }

                        return templates.FirstOrDefault();
                    }
                }

                return null;
            }
        }

        #endregion

        #region Existing Items Handling

        /// <summary>
        /// Policy for items that already exist at the target. The constructor derives it from the
        /// global HandleExistingItem option. A rule set with ExistingItemsHandling may replace it
        /// in CreateOptionsRuleBased.
        /// </summary>
        public enum ExistingItemsHandling
        {
            AddExtensionToNew,
            Skip,
            Overwrite,
            IncrementalMigration,
            IncrementalMigrationAddVersion,
            IncrementalMigrationUpdateProperties,
            IncrementalMigrationSecurityOnly,
        }

        #endregion

        #region ItemVersionsDeployment enum

        /// <summary>
        /// Which versions of each item to deploy. The rule-based path sets only All or Last.
        /// ModifiedDate and SpecificMajorAndMinor can only come through the property setter.
        /// </summary>
        public enum ItemVersionsDeployment
        {
            All,
            Last,
            ModifiedDate,
            SpecificMajorAndMinor
        }
        #endregion
        /// <summary>
        /// A public field read and written directly. The constructor's switch gives it its first
        /// value.
        /// </summary>
        public ExistingItemsHandling HandleExisting;

        /// <summary>
        /// The selected source items, which the constructor guarantees are not null. CreateOptions,
        /// CreateMappings and InitializeGeneralOptions all start their walks from these roots.
        /// </summary>
        private readonly InfoItemCollection _items;
        /// <summary>
        /// Value mapping files registered per property pair through SetValueMappingFiles.
        /// GetValueMappingFiles adds the file found here after the per-container files, so this one
        /// is applied last.
        /// </summary>
        private readonly Dictionary<PropertyPair, string> _valueMappingFiles;
        private readonly CompositeInfoItem _target;
        /// <summary>
        /// Items that must not be deployed, with a string for each. The constructor replaces a null
        /// argument with an empty dictionary, so later reads need no null check.
        /// </summary>
        private readonly Dictionary<InfoItem, string> _allBadItems;
        /// <summary>
        /// Options per source container. The CreateOptions branches fill it and almost every other
        /// member reads it. Some walks skip a container without an entry, while others dereference
        /// the entry and need it to exist.
        /// </summary>
        private readonly ConcurrentDictionary<CompositeInfoItem, CompositeDeploymentOptions> _itemsOptions = new ConcurrentDictionary<CompositeInfoItem, CompositeDeploymentOptions>();

        /// <summary>
        /// Set by InitializeGeneralOptions to true when a selected non-container item exists. The
        /// DeployFiles setter pushes its value into each option's DeployDocuments.
        /// </summary>
        private bool _deployFiles;
        /// <summary>
        /// True when a container is selected, or when the target is anything other than a folder.
        /// CreateMappings reads it to decide whether subfolder property sets join a mapping.
        /// </summary>
        private bool _deployStructure;
        /// <summary>
        /// Computed by InitializeGeneralOptions and cleared by CreateOptions when security is not
        /// allowed. The DeploySecurity setter writes it without that check.
        /// </summary>
        private bool _deploySecurity;
        /// <summary>
        /// Gate for _deploySecurity: CreateOptions clears _deploySecurity when this is false.
        /// InitializeGeneralOptions sets it from area and capability checks, and
        /// CreateDefaultOptions and CreateLiveLinkOptions may turn it back on.
        /// </summary>
        private bool _allowDeploySecurity;
        /// <summary>
        /// Read once from the GenerateAdvancedDeployOptions app setting. When true,
        /// CreateLiveLinkOptions derives list templates for containers whose itemType is 0 from the
        /// itemType values found below them.
        /// </summary>
        private readonly bool _generateAdvancedDeployOptions;

        /// <summary>
        /// The initializer sets true, but the constructor then sets it to false, so an instance
        /// starts with false.
        /// </summary>
        public bool DeployLastMinorAsMajorVersion { get; set; } = true;

        /// <summary>
        /// These start as true and change only through their matching properties.
        /// </summary>
        private bool _changeListsToSupportMajorVersions = true;
        private bool _changeListsToSupportMinorVersions = true;
        private bool _supportAttachments = true;
        private bool _requireContentApproval = true;
        private bool _allowMultiResponse = true;

        /// <summary>
        /// Target property sets handed out by UpdateChildrenPropertySets, without duplicates. That
        /// method only adds to this collection.
        /// </summary>
        private readonly InfoItemPropertySetCollection _createdPropertySets = new InfoItemPropertySetCollection();
        /// <summary>
        /// Mappings built by CreateMappings. It clears this list first, so calling it again
        /// rebuilds rather than accumulates. ReplaceMapping removes an entry and appends its
        /// replacement at the end.
        /// </summary>
        private readonly List<PropertyMapping> _mappings = new List<PropertyMapping>();
        /// <summary>
        /// Maps each PropertyMapping to the InfoItemCollection of source items it covers.
        /// CreateMappings and ReplaceMapping keep it in step with _mappings.
        /// </summary>
        public readonly Hashtable MappingToSourceItems = new Hashtable();

        /// <summary>
        /// Starts at 1. CreateOptionsRuleBased overwrites it with the rule set's NumVersions.
        /// </summary>
        private int _numVersionsToDeploy = 1;

        private string _incrementalDeploymentDateTime1 = string.Empty;
        private string _incrementalDeploymentDateTime2 = string.Empty;
        private string _numOfMajorMinorVersionToDeploy = string.Empty;

        private ItemVersionsDeployment _itemVersionsOption;

        private Talnelio.DE2.BusinessLogic.DeploymentFilter.DeploymentFilterCondition _incrementalDeploymentCondition;

        /// <summary>
        /// Requires non-null items and target and accepts a null allBadItems. Besides storing the
        /// arguments, it reads the advanced-options app setting, converts the global existing-item
        /// policy into HandleExisting and runs InitializeGeneralOptions. No per-container options
        /// exist until CreateOptions is called.
        /// </summary>
        public DeployItemsOptions(InfoItemCollection items, CompositeInfoItem target,
                                  Dictionary<InfoItem, string> allBadItems)
        {
            // The version flags start false here, and CreateOptionsRuleBased or callers may set
            // them later. DeployLastMinorAsMajorVersion is reset despite its initializer.
            DeployOnlyApprovedVersions = false;
            DeployMinorAsMajorVersions = false;
            DeployLastMinorAsMajorVersion = false;
            FolderHierarchyProperty = null;

            if (items == null)
            {
                throw new ArgumentNullException("items");
            }
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            _target = target;
            _items = items;
            // An empty dictionary replaces null, so IsItemNonDeployable(InfoItemPropertySet) and
            // AllBadItems can use the field directly.
            if (allBadItems == null)
                _allBadItems = new Dictionary<InfoItem, string>(0);
            else
                _allBadItems = allBadItems;

            // Only "true" or "false", in any casing, parses. A value such as "yes" makes
            // Boolean.Parse throw, and the exception is swallowed, leaving the flag false. Any
            // failure to read the configuration has the same result.
            try
            {
                var generateAdvancedDeployOptions = ConfigurationManager.AppSettings["GenerateAdvancedDeployOptions"];
                if (!String.IsNullOrEmpty(generateAdvancedDeployOptions))
                    _generateAdvancedDeployOptions = Boolean.Parse(generateAdvancedDeployOptions);
            }
            catch(Exception) {}

            // A one-to-one translation of the global option. Any value not listed reaches the
            // default arm and becomes AddExtensionToNew.
            switch (Talnelio.Common.Options.OptionHandleExistingItem)
            {
                case HandleExistingItem.AddExtension:
                    HandleExisting = ExistingItemsHandling.AddExtensionToNew;
                    break;
                case HandleExistingItem.Overwrite:
                    HandleExisting = ExistingItemsHandling.Overwrite;
                    break;
                case HandleExistingItem.Skip:
                    HandleExisting = ExistingItemsHandling.Skip;
                    break;
                case HandleExistingItem.IncrementalMigration:
                    HandleExisting = ExistingItemsHandling.IncrementalMigration;
                    break;
                case HandleExistingItem.IncrementalMigrationAddVersion:
                    HandleExisting = ExistingItemsHandling.IncrementalMigrationAddVersion;
                    break;
                case HandleExistingItem.IncrementalMigrationUpdateProperties:
                    HandleExisting = ExistingItemsHandling.IncrementalMigrationUpdateProperties;
                    break;
                case HandleExistingItem.IncrementalMigrationSecurityOnly:
                    HandleExisting = ExistingItemsHandling.IncrementalMigrationSecurityOnly;
                    break;
                default:
                    HandleExisting = ExistingItemsHandling.AddExtensionToNew;
                    break;
            }

            // Needs _items and _target already set, since it reads both. It does not touch
            // _valueMappingFiles, which is created afterwards.
            InitializeGeneralOptions();

            _valueMappingFiles = new Dictionary<PropertyPair, string>();
        }

        /// <summary>
        /// Looks among the direct children of parent for a site to reuse. The name is first made
        /// valid for the target store. The first site that is neither filtered nor broken, has a
        /// DisplayName equal to that name and a TemplateId equal to the template's, is returned,
        /// and null otherwise. parent must belong to an SPS2003InfoStore, because the cast result
        /// is dereferenced.
        /// </summary>
        private static CompositeInfoItem GetExistingSiteTarget(CompositeInfoItem parent, string targetName, SPS2003SiteTemplate template)
        {
            targetName = SPS2003SourceHandler.GetValidName(
                (parent.InfoStore as SPS2003InfoStore).
                GetValidSPSFileName(targetName, SPSUtils.IsSitePage(parent, typeof(SPS2003DocumentLibrary))));

            foreach (InfoItem item in parent)
            {
                if (item.IsFiltered || item.IsBroken)
                    continue;

                if (!(item is SPS2003Site))
                    continue;

                bool isCorrectTemplate;
                // An area matches on name alone and its template is not compared, so any area with
                // the right display name is reused.
                if (item is SPS2003Area)
                    isCorrectTemplate = true;
                else
                    isCorrectTemplate = ((SPS2003Site) item).TemplateId == template.TemplateId;

                // Plain string equality: the display name must match the validated name exactly,
                // including case.
                if (isCorrectTemplate && item.DisplayName == targetName)
                    return (SPS2003Site) item;
            }

            return null;
        }

        /// <summary>
        /// Assigns ChildrenPropertySet to each reachable option, breadth-first from the selected
        /// containers. Non-flat site targets take the first document library set of an existing
        /// site, or the default document library set of their template. List targets take a
        /// duplicated set from their list template, and folders take their parent's set or one
        /// derived from the target. Sets for auto-created lists are shared per URL, and at the end
        /// each site receives its URL-to-set map as AutoCreatedListTemplateToCreatedPropertySet.
        /// </summary>
        public void UpdateChildrenPropertySets()
        {
            // Holds containers still to process. Children are appended while their parent is
            // handled, so each parent gets its set before its children are dequeued.
            Queue<CompositeInfoItem> q = new Queue<CompositeInfoItem>();
            // Shared across the whole walk rather than reset per item. Branches that create a
            // fresh set turn it on, and the folder fallbacks that hand out _target's first
            // children set turn it off. The value left by the last branch decides whether the
            // current set is added to CreatedPropertySets in the list and folder path.
            bool autoCreateNewPropertySets = true;
            // Maps a container to the target container in which an existing site of the same name
            // is sought. Roots map to _target, and children of a reused site map to that site, so
            // nested reuse follows the existing hierarchy.
            Hashtable itemsForSeach = new Hashtable();

            // Per site-level option item, maps the URL of each auto-created list to the property
            // set built for it. A site's default library and a list option that resolve to the
            // same URL therefore share one set.
            Dictionary<CompositeInfoItem, Dictionary<string, InfoItemPropertySet>> itemsToListTemplateToPropertySet =
                new Dictionary<CompositeInfoItem, Dictionary<string, InfoItemPropertySet>>();

            // Roots are the selected containers that are neither filtered nor broken. Those
            // without options are not enqueued at all, so their subtrees get no children property
            // set here.
            foreach (var item in _items.OfType<CompositeInfoItem>().Where(item => !item.IsFiltered && !item.IsBroken))
            {
                CompositeDeploymentOptions itemOptions = this[item];
                if (itemOptions == null)
                    continue;

                // Marked before any property set is assigned. What the flag triggers is decided by
                // CompositeDeploymentOptions.
                itemOptions.RequireRaiseModified = true;
                q.Enqueue(item);
                itemsForSeach[item] = _target;
            }

            var useExistingContainers = Talnelio.Common.Options.OptionDeployUseExistingContainers;
            Dictionary<CompositeDeploymentOptions, InfoItemPropertySet> flatDeployTargetToPropetySet = new Dictionary<CompositeDeploymentOptions, InfoItemPropertySet>();

            while (q.Count != 0)
            {
                CompositeInfoItem item = q.Dequeue();
                if (item.IsFiltered || item.IsBroken)
                    continue;
                if (item is SPS2003ListTemplate)
                    continue;

                InfoItemPropertySet childrenPropertySet = null;
                // Dereferenced without a null check, so each container reached here, including
                // descendants enqueued below, needs an entry in _itemsOptions. The CreateOptions
                // walks create one for the containers they visit.
                CompositeDeploymentOptions itemOptions = this[item];

                Log.WriteLine(LogLevel.Debug, this, "Updating Children Property Sets for item '{0}'", item.Url);

                Type itemTarget = itemOptions.TargetType;

                // Site-like targets, WSS sites and areas, are handled apart from list and folder
                // targets.
                bool isSPSCompatible = SPS2003Wss.IsOrParentOfType(itemTarget) || SPS2003Area.IsOrParentOfType(itemTarget);
                
                // A non-flat site keeps its structure. Its children set is the set of the document
                // library that will receive its documents.
                if (!itemOptions.FlatDeploy && isSPSCompatible)
                {
                    if (!itemsToListTemplateToPropertySet.ContainsKey(itemOptions.Item))
                        itemsToListTemplateToPropertySet[itemOptions.Item] = new Dictionary<string, InfoItemPropertySet>();

                    CompositeInfoItem existingSiteTarget = null;
                    // Existing sites are reused only when the global DeployUseExistingContainers
                    // option is on. Otherwise a new site is assumed.
                    if (useExistingContainers)
                    {
                        CompositeInfoItem existingItemTarget = (CompositeInfoItem)itemsForSeach[item];

                        if (existingItemTarget != null)
                            existingSiteTarget = GetExistingSiteTarget(existingItemTarget, itemOptions.Title, itemOptions.Template);
                    }

                    // When an existing site is reused, the set of its first document library is
                    // taken. With none, the store's default document library set is used, so the
                    // documents still have a target set.
                    if (existingSiteTarget != null)
                    {
                        for (int j = 0, max = existingSiteTarget.ChildCount; j < max; j++)
                        {
                            InfoItem child = existingSiteTarget[j];
                            if (item.IsFiltered || child.IsBroken)
                                continue;
                            if (!(child is SPS2003DocumentLibrary))
                                continue;

                            childrenPropertySet = ((SPS2003DocumentLibrary) child).ChildrenPropertySet;
                            // Use the first Document library. Should we do anything in case
                            // we find more than one document library?
                            break;
                        }

                        if (childrenPropertySet == null)
                            childrenPropertySet = _target.InfoStore.GetDefaultPropertySet(
                                SPS2003InfoStore.CreatePropertySetCompositeType((int)SPBaseType.DocumentLibrary, (int)SPListTemplateType.DocumentLibrary));
                    }
                    else
                    {
                        // For a new site, the template's default document library decides the set.
                        // A template without one leaves the site's ChildrenPropertySet null, and
                        // CreateMappings then builds no mapping for its documents.
                        bool hasDefaultDocLib = false;
                        try
                        {
                            // Any error while inspecting the template is logged at debug level and
                            // treated as "no default library".
                            hasDefaultDocLib = itemOptions.Template != null && itemOptions.Template.HasDefaultDocLib();
                        }
                        catch (Exception exception)
                        {
                            Log.WriteLine(LogLevel.Debug, this, "UpdateChildrenPropertySets(): Failed checking if template {0} has a default document library", itemOptions.Template.Title, exception);
                        }

                        if (hasDefaultDocLib)
                        {
                            SPS2003SiteTemplateList list = itemOptions.Template.GetDefaultDocLib();
                            var infoStore = (SPS2003InfoStore) _target.InfoStore;
                            // The library URL is the site's new URL plus the template list's URL.
                            // For example, sites/a and Shared Documents give sites/a/Shared
                            // Documents with a '/' separator. This URL keys the shared-set map.
                            var docLibraryUrl = itemOptions.NewUrl + infoStore.UrlSeparator + list.Url;

                            // Reuse applies only to auto-created libraries, so a second visit for
                            // the same item at the same URL gets the same set.
                            if (list.AutoCreated && itemsToListTemplateToPropertySet[itemOptions.Item].ContainsKey(docLibraryUrl))
                                childrenPropertySet = itemsToListTemplateToPropertySet[itemOptions.Item][docLibraryUrl];

                            // The store may fail to build a set for the list and return null. The
                            // default document library set then stands in.
                            if (childrenPropertySet == null)
                                childrenPropertySet = infoStore.CreatePropertySet(list, docLibraryUrl);

                            if (childrenPropertySet == null)
                            {
                                childrenPropertySet = _target.InfoStore.GetDefaultPropertySet(
                                    SPS2003InfoStore.CreatePropertySetCompositeType((int)SPBaseType.DocumentLibrary, (int)SPListTemplateType.DocumentLibrary));
                            }

                            // Stored after creation so that list options of this site with the
                            // same URL find it in the flat branch.
                            if (list.AutoCreated)
                                itemsToListTemplateToPropertySet[itemOptions.Item][docLibraryUrl] = childrenPropertySet;
                        }
                        else
                            childrenPropertySet = null;
                    }

                    itemOptions.ChildrenPropertySet = childrenPropertySet;

                    // The Contains check keeps CreatedPropertySets free of duplicates when several
                    // sites share a set.
                    if (childrenPropertySet != null && !CreatedPropertySets.Contains(childrenPropertySet))
                        CreatedPropertySets.Add(childrenPropertySet);

                    // Only container children are queued, because documents are covered by the
                    // site's set. A child of a reused site searches inside that site. Children of
                    // a new site have no entry in itemsForSeach, so they find no existing site.
                    int subItemsCount = item.ChildCount;
                    for (int i = 0; i < subItemsCount; i++)
                    {
                        InfoItem subItem = item[i];
                        if (subItem.IsFiltered || subItem.IsBroken)
                            continue;
                        if (!(subItem is CompositeInfoItem))
                            continue;

                        q.Enqueue(subItem as CompositeInfoItem);
                        if (existingSiteTarget != null)
                            itemsForSeach[subItem] = existingSiteTarget;
                    }
                }
                else if (itemOptions.FlatDeploy & isSPSCompatible || itemTarget == typeof (SPS2003DocumentLibrary) ||
                         itemTarget == typeof (SPS2003ImageLibrary) ||
                         itemTarget == typeof (SPS2003List) ||
                         itemTarget == typeof(SPS2003Folder) ||
                         itemTarget == null)
                {
                    // A parent processed earlier may have pushed its set to this option. A pushed
                    // non-null set is used as is, and the template logic below is skipped.
                    if (flatDeployTargetToPropetySet.ContainsKey(itemOptions))
                        childrenPropertySet = flatDeployTargetToPropetySet[itemOptions];

                    if (childrenPropertySet == null)
                    {
                        // List-like targets and flat sites build their set from a template.
                        // Folders are handled in the branch further below.
                        if (itemOptions.FlatDeploy & isSPSCompatible ||
                            itemTarget == typeof (SPS2003DocumentLibrary) ||
                            itemTarget == typeof (SPS2003ImageLibrary) ||
                            itemTarget == typeof (SPS2003List) )
                        {
                            // A template taken from a live target site.
                            if (itemOptions.ListTemplate is SPS2003ListTemplate)
                            {
                                SPS2003ListTemplate template = itemOptions.ListTemplate as SPS2003ListTemplate;

                                CompositeInfoItem parentItem = itemOptions.Item;
                                // For an auto-created list, climbs to the nearest ancestor that
                                // has a shared-set map. The climb ends with null when no ancestor
                                // has one, and then nothing is shared.
                                if (template.IsAutomaticallyCreated)
                                    while (parentItem != null && !itemsToListTemplateToPropertySet.ContainsKey(parentItem))
                                        parentItem = parentItem.Parent;
                                
                                // The list's NewUrl is the key, the same value the site branch
                                // uses for its default library.
                                if (template.IsAutomaticallyCreated && parentItem != null && itemsToListTemplateToPropertySet[parentItem].ContainsKey(itemOptions.NewUrl))
                                    childrenPropertySet = itemsToListTemplateToPropertySet[parentItem][itemOptions.NewUrl];

                                if (childrenPropertySet == null)
                                {
                                    // A copy of the template's children set is registered with the
                                    // store under the list's new URL. Changes made to it therefore
                                    // do not touch the template's own set.
                                    childrenPropertySet =
                                        _target.InfoStore.CreatePropertySet(
                                            ((SPS2003ListTemplate) itemOptions.ListTemplate).ChildrenPropertySet.DuplicatePropertySet(), false,
                                            ((SPS2003ListTemplate) itemOptions.ListTemplate).ChildrenPropertySet.CompositeType,
                                            false, true, itemOptions.NewUrl);
                                    autoCreateNewPropertySets = true;
                                }

                                // The _ModerationStatus column is editable only when the template
                                // has content approval.
                                var moderationStatusProperty = childrenPropertySet["_ModerationStatus"];
                                if (moderationStatusProperty != null)
                                {
                                    moderationStatusProperty.CanChangeValue = template.ContentApproval;
                                }

                                if (template.IsAutomaticallyCreated && parentItem != null)
                                    itemsToListTemplateToPropertySet[parentItem][itemOptions.NewUrl] = childrenPropertySet;
                            }
                            else if (itemOptions.ListTemplate is SPS2003SiteTemplateList)
                            {
                                // A template taken from a site template definition. The handling
                                // mirrors the live-template branch.
                                SPS2003SiteTemplateList template =
                                    (SPS2003SiteTemplateList) itemOptions.ListTemplate;

                                CompositeInfoItem parentItem = itemOptions.Item;
                                if (template.AutoCreated)
                                    while (!itemsToListTemplateToPropertySet.ContainsKey(parentItem) && parentItem != null)
                                        parentItem = parentItem.Parent;

                                if (template.AutoCreated &&
                                    itemsToListTemplateToPropertySet[parentItem].ContainsKey(itemOptions.NewUrl))
                                    childrenPropertySet = itemsToListTemplateToPropertySet[parentItem][itemOptions.NewUrl];

                                if (childrenPropertySet == null)
                                {
                                    childrenPropertySet =
                                        _target.InfoStore.CreatePropertySet(template.PropertySet.DuplicatePropertySet(), false,
                                                                            template.PropertySet.CompositeType,
                                                                            false, true, itemOptions.NewUrl);
                                    autoCreateNewPropertySets = true;
                                }

                                var moderationStatusProperty = childrenPropertySet["_ModerationStatus"];
                                if (moderationStatusProperty != null)
                                {
                                    moderationStatusProperty.CanChangeValue = template.ContentApproval;
                                }

                                if (template.AutoCreated)
                                    itemsToListTemplateToPropertySet[parentItem][itemOptions.NewUrl] = childrenPropertySet;
                            }
                            else if (isSPSCompatible && itemOptions.Template != null)
                            {
                                // continue leaves this option's ChildrenPropertySet untouched and
                                // queues none of its children.
                                if (!itemOptions.Template.HasDefaultDocLib())
                                 continue;

                                // A flat site collects its content into one library. The set comes
                                // from the template's default library and is remembered under that
                                // library's URL when the library is auto-created.
                                var list = itemOptions.Template.GetDefaultDocLib();
                                var infoStore =
                                    (SPS2003InfoStore) _target.InfoStore;
                                var url = itemOptions.NewUrl + infoStore.UrlSeparator + list.Url;

                                // The duplicate is registered with the store under the site's
                                // NewUrl, while the map below stores it under the library URL
                                // built above.
                                childrenPropertySet =
                                    _target.InfoStore.CreatePropertySet(
                                        itemOptions.Template.GetDefaultDocLib().PropertySet.DuplicatePropertySet(), false,
                                        list.PropertySet.CompositeType,
                                        false, true, itemOptions.NewUrl);
                                autoCreateNewPropertySets = true;

                                if (!itemsToListTemplateToPropertySet.ContainsKey(itemOptions.Item))
                                    itemsToListTemplateToPropertySet[itemOptions.Item] = new Dictionary<string, InfoItemPropertySet>();

                                if (list.AutoCreated)
                                    itemsToListTemplateToPropertySet[itemOptions.Item][url] = childrenPropertySet;
                            }
                            else
                                childrenPropertySet = null;

                            // Clears the hidden and template flags on the set built from a
                            // template.
                            if (childrenPropertySet != null)
                            {
                                childrenPropertySet.IsHidden = false;
                                childrenPropertySet.IsTemplate = false;
                            }

                            // Cached per option, so a second visit to this option reuses the set
                            // rather than building another.
                            flatDeployTargetToPropetySet[itemOptions] = childrenPropertySet;
                        }
                        else if (itemTarget == typeof (SPS2003Folder))
                        {
                            CompositeInfoItem parentItem = item.Parent;
                            // A folder whose parent has no options is a top-level folder. It takes
                            // a copy of the target site's first document library set when there is
                            // one, and otherwise the target's first children set. A folder under
                            // an option inherits that parent's set.
                            if (parentItem == null || this[parentItem] == null)
                            {
                                if (SPS2003Site.IsOrParentOfType(this.Target.GetType()))
                                {
                                    // Picks the first list with the document library server
                                    // template. Its children set is copied, so the folder's
                                    // mappings do not alter the live list's set.
                                    InfoItemPropertySet temp = ((SPS2003Site) _target).Children.OfType<SPS2003BaseList>()
                                        .Where(c => c.ServerTemplate == (int)SPListTemplateType.DocumentLibrary)
                                        .Select(c => c.ChildrenPropertySet)
                                        .FirstOrDefault();

                                    if (temp != null)
                                    {
                                        childrenPropertySet =
                                            _target.InfoStore.CreatePropertySet(temp.DuplicatePropertySet(), false,
                                                                                temp.CompositeType, false, true);
                                        autoCreateNewPropertySets = true;
                                    }
                                    else
                                    {
                                        // The target's own set is shared rather than copied, which
                                        // is why autoCreateNewPropertySets is turned off.
                                        // ChildrenPropertySets must hold at least one entry.
                                        childrenPropertySet = _target.ChildrenPropertySets[0];
                                        autoCreateNewPropertySets = false;
                                    }
                                }
                                else
                                {
                                    childrenPropertySet = _target.ChildrenPropertySets[0];
                                    autoCreateNewPropertySets = false;
                                }
                            }
                            else
                                childrenPropertySet = this[parentItem].ChildrenPropertySet;
                        }
                        else
                            childrenPropertySet = null;
                    }

                    itemOptions.ChildrenPropertySet = childrenPropertySet;

                    if (autoCreateNewPropertySets && childrenPropertySet != null && !CreatedPropertySets.Contains(childrenPropertySet))
                        CreatedPropertySets.Add(childrenPropertySet);

                    // A null target type means flat deployment, so this container's children are
                    // not walked separately. Otherwise each child container is queued and primed
                    // with this container's set through the cache.
                    if (itemTarget != null)
                    {
                        int subItemsCount = item.ChildCount;
                        for (int i = 0; i < subItemsCount; i++)
                        {
                            InfoItem subItem = item[i];
                            if (subItem.IsFiltered || subItem.IsBroken)
                                continue;
                            if (!(subItem is CompositeInfoItem))
                                continue;

                            q.Enqueue(subItem as CompositeInfoItem);

                            // When the child is processed, a non-null cached set is taken
                            // unchanged, so child folders of a list share the list's set.
                            CompositeDeploymentOptions subItemOptions = this[subItem as CompositeInfoItem];
                            flatDeployTargetToPropetySet[subItemOptions] = childrenPropertySet;
                        }
                    }
                }
            }

            // After the walk, each site-level option receives its URL-to-set map, so the set made
            // for each auto-created list can be found later.
            foreach (CompositeInfoItem item in itemsToListTemplateToPropertySet.Keys)
            {
                CompositeDeploymentOptions option = Options[item];

                if (option != null)
                    option.AutoCreatedListTemplateToCreatedPropertySet = itemsToListTemplateToPropertySet[item];
            }
        }

        /// <summary>
        /// Picks a list template from a site template for a source list. It returns the first
        /// creatable list whose Type equals the source's server template, else the first creatable
        /// list of the same base type, else null. Example: source server template 101 with
        /// creatable lists [100, 101] gives the 101 entry, and [100, 104] gives 100.
        /// </summary>
        private static SPS2003SiteTemplateList GetValidListTemplate(SPS2003SiteTemplate siteTemplate,
                                                                    SPS2003BaseList list, bool rootSite)
        {
            SPS2003SiteTemplateList validTemplate = null;
            foreach (SPS2003SiteTemplateList template in siteTemplate.GetCreatableLists(rootSite, list.BaseType))
            {
                if (template.Type == list.ServerTemplate)
                    return template;

                if (validTemplate == null)
                    validTemplate = template;
            }

            return validTemplate;
        }

        /// <summary>
        /// The same choice as above against a live target site, comparing ServerTemplate.
        /// </summary>
        private static SPS2003ListTemplate GetValidListTemplate(SPS2003Site site, SPS2003BaseList list)
        {
            SPS2003ListTemplate validTemplate = null;
            foreach (SPS2003ListTemplate template in site.GetCreatableLists(list.BaseType))
            {
                if (template.ServerTemplate == list.ServerTemplate)
                    return template;

                if (validTemplate == null)
                    validTemplate = template;
            }

            return validTemplate;
        }

        /// <summary>
        /// Sets the deploy flags from the selection and the target. _deploySecurity starts from the
        /// store's capability when anything is selected. _deployFiles and _deployStructure record
        /// whether documents and containers are selected. Security is then disabled when the target
        /// or any selected item sits under an area, when the store cannot update security, or for
        /// online-to-online moves.
        /// </summary>
        private void InitializeGeneralOptions()
        {
            if (_items.Count > 0)
            {
                _deploySecurity = _target.InfoStore.CanUpdateSecurity;
            }

            // The enumerator skips broken and filtered items, so those do not turn either flag on.
            IInfoItemEnumerator infoItemEnumerator = new ItemsEnumerator();
            infoItemEnumerator.SkipBroken = true;
            infoItemEnumerator.SkipFiltered = true;
            infoItemEnumerator.SetItems(_items);

            // Stops as soon as both a document and a container have been seen, since neither flag
            // can change after that.
            while (infoItemEnumerator.MoveNext())
            {
                if (!(infoItemEnumerator.Current is CompositeInfoItem))
                {
                    _deployFiles = true;

                    if (_deployStructure)
                        break;
                }
                else
                {
                    _deployStructure = true;
                    if (_deployFiles)
                        break;
                }
            }

            infoItemEnumerator.Dispose();

            // Each target other than a folder counts as a structure deployment, even when only
            // documents are selected. A folder target keeps the value from the scan.
            if (!(_target is SPS2003Folder))
                _deployStructure = true;

            bool anySelectedItemFromArea = false;
            bool targetIsFromArea = false;

            // Area ancestry is checked only for SharePoint stores. For other stores both flags
            // stay false, and only the capability check below applies.
            if (InfoStoreUtility.GetInfoStoreGenericType(_target.InfoStore) == InfoStoreGenericType.SharePoint)
            {
                InfoItem infoItem = _target;
                while (infoItem != null)
                {
                    if (infoItem is SPS2003Area)
                    {
                        targetIsFromArea = true;
                        break;
                    }

                    infoItem = infoItem.Parent;
                }

                // Climbs each selected item's ancestor chain. The first item found under an area
                // ends the search.
                foreach (InfoItem item in _items)
                {
                    infoItem = item;
                    while (infoItem != null)
                    {
                        if (infoItem is SPS2003Area)
                        {
                            anySelectedItemFromArea = true;
                            break;
                        }

                        infoItem = infoItem.Parent;
                    }

                    if (anySelectedItemFromArea)
                        break;
                }
            }

            // _deploySecurity may already be true from the capability read, and this clears it
            // again in the area case. _allowDeploySecurity records whether security can be offered
            // at all.
            if (anySelectedItemFromArea || targetIsFromArea || !_target.InfoStore.CanUpdateSecurity)
            {
                _deploySecurity = false;
                _allowDeploySecurity = false;
            }
            else
                _allowDeploySecurity = true;

            // Online-to-online migrations never deploy security. This reads _items[0] only when
            // at least one item is selected.
            if (_target.InfoStore.InfoStoreType == InfoStoreType.SPS2007Online && _items.Count > 0 && _items[0].InfoStore.InfoStoreType == InfoStoreType.SPS2007Online)
            {
                _deploySecurity = false;
                _allowDeploySecurity = false;
            }
        }

        /// <summary>
        /// A key lookup in the bad-items map.
        /// </summary>
        private bool IsItemNonDeployable(InfoItem item)
        {
            return (_allBadItems != null && _allBadItems.ContainsKey(item));
        }

        /// <summary>
        /// A property set counts as non-deployable when any bad item uses it. Each call scans all
        /// bad items, and CreateMappings calls it once per candidate set.
        /// </summary>
        private bool IsItemNonDeployable(InfoItemPropertySet propertySet)
        {
            return (_allBadItems.Keys.Any(item => item.PropertySet == propertySet));
        }

        /// <summary>
        /// Rebuilds _mappings and MappingToSourceItems. Each deployable selected item is processed
        /// breadth-first. For each one it collects the source property sets brought to the target,
        /// the items each set covers, and the containers whose options the mapping affects. Each
        /// (source set, target set) pair then gets one mapping reused across items, rule mapping
        /// files and a per-store custom file are imported into it, and the covered items are
        /// recorded for it.
        /// </summary>
        public void CreateMappings()
        {
            Log.WriteLine(LogLevel.Debug, this, "Started creating mappings.");
            Queue<InfoItem> q = new Queue<InfoItem>();
            // Earlier results are discarded, and each option's AffectingPropertyMapping is cleared
            // just below, so the method can run again after options change.
            MappingToSourceItems.Clear();
            _mappings.Clear();
            // Maps a key string to its mapping, so a pair reached from several items resolves to
            // the mapping created the first time.
            Hashtable existingMappings = new Hashtable();

            foreach (CompositeDeploymentOptions itemOptions in _itemsOptions.Values)
            {
                itemOptions.AffectingPropertyMapping.Clear();
            }

            foreach (InfoItem item in _items)
            {
                if (!item.IsFiltered && !item.IsBroken && !IsItemNonDeployable(item))
                {
                    if (!(item is CompositeInfoItem))
                        q.Enqueue(item);
                    else
                    {
                        // This indexer on the concurrent dictionary throws KeyNotFoundException
                        // rather than returning null. Each selected container must already have
                        // options when this runs.
                        if (_itemsOptions[((CompositeInfoItem)item)].TargetType != typeof(IDoNotDeployOption))
                            q.Enqueue(item);
                    }
                }
            }

            Dictionary<InfoItemPropertySet, InfoItemCollection> matchedPropertySetToItems =
                new Dictionary<InfoItemPropertySet, InfoItemCollection>();

            while (q.Count != 0)
            {
                InfoItem item = q.Dequeue();
                if (item.IsFiltered || item.IsBroken)
                    continue;
                if (item is SPS2003ListTemplate)
                    continue;

                if (IsItemNonDeployable(item))
                    continue;

                InfoItemPropertySet propertySetToFolder;

                List<InfoItemPropertySet> matchedPropertySets = new List<InfoItemPropertySet>();
                // Both per-item collections start empty for each dequeued item. Only
                // existingMappings persists across items.
                matchedPropertySetToItems.Clear();

                List<InfoItem> itemsAffectedByMapping = new List<InfoItem>();

                // Containers map their content to their option's ChildrenPropertySet. Documents
                // selected on their own map to the target's first children set.
                if (item is CompositeInfoItem)
                {
                    CompositeDeploymentOptions options = this[item as CompositeInfoItem];
                    if (options == null || options.TargetType == typeof(IDoNotDeployOption))
                        continue;

                    Type type = options.TargetType;
                    bool isSPSCompatible = SPS2003Wss.IsOrParentOfType(type) || SPS2003Area.IsOrParentOfType(type);

                    propertySetToFolder = options.ChildrenPropertySet;

                    // The non-short-circuit & gives the same result as && here, since both
                    // operands are plain bools.
                    if (!options.FlatDeploy & isSPSCompatible)
                    {
                        // A non-flat site option is expected to have a Template here. The result
                        // gates whether its documents can be mapped.
                        bool hasDefaultDocLib = options.Template.HasDefaultDocLib();

                        itemsAffectedByMapping.Add(item);

                        for (int j = 0, max = (item as CompositeInfoItem).ChildCount; j < max; j++)
                        {
                            InfoItem child = (item as CompositeInfoItem)[j];
                            if (child.IsFiltered || child.IsBroken)
                                continue;
                            if (child is SPS2003ListTemplate)
                                continue;

                            if (IsItemNonDeployable(child))
                                continue;

                            // Child containers get their own pass through the main queue.
                            // Documents are grouped by their property set, but only when the new
                            // site gets a default library to hold them.
                            if (options.DeployChildren && child is CompositeInfoItem)
                                q.Enqueue(child);
                            else if (options.DeployDocuments & hasDefaultDocLib && !(child is CompositeInfoItem))
                            {
                                InfoItemCollection collection;
                                if (!matchedPropertySetToItems.TryGetValue(child.PropertySet, out collection))
                                {
                                    collection = new InfoItemCollection();
                                    matchedPropertySetToItems[child.PropertySet] = collection;
                                }

                                collection.Add(child);
                                if (!matchedPropertySets.Contains(child.PropertySet))
                                    matchedPropertySets.Add(child.PropertySet);
                            }
                        }
                    }
                        // options.FlatDeploy - everything is one big container
                    // checks if it's one of the SPS containers that exist in sps
                    else if (options.FlatDeploy & isSPSCompatible && options.Template.HasDefaultDocLib() ||
                             type == typeof (SPS2003DocumentLibrary) || type == typeof (SPS2003ImageLibrary) ||
                             type == typeof (SPS2003List) || type == typeof(SPS2003Folder) || type == null)
                    {
                        // Reached for flat sites with a default library and for list, folder and
                        // null targets. & binds tighter than &&, and && tighter than ||, so the
                        // flat-site test needs all three conditions while each type test stands
                        // alone.
                        if (IsItemNonDeployable(item))
                            continue;

                        List<InfoItemPropertySet> propertySets;

                        // An exact SPS2003Folder source, not a subclass, contributes only its own
                        // set, and only when its documents are deployed.
                        if (item.GetType() == typeof (SPS2003Folder))
                        {
                            if (options.DeployDocuments)
                            {
                                propertySets = new List<InfoItemPropertySet>(1)
                                               {
                                                   item.PropertySet
                                               };
                            }
                            else
                            {
                                propertySets = new List<InfoItemPropertySet>(0);
                            }
                        }
                        else
                        {
                            // Other containers offer each of their children property sets, minus
                            // those excluded below.
                            propertySets = new List<InfoItemPropertySet>();
                            CompositeInfoItem itemAsComposite = item as CompositeInfoItem;
                            bool isTypeIsDocOrImageOrList = type == typeof (SPS2003List) ||
                                                            type == typeof (SPS2003DocumentLibrary) ||
                                                            type == typeof (SPS2003ImageLibrary);
                            InfoStoreGenericType infoStoreGenericType =
                                InfoStoreUtility.GetInfoStoreGenericType(item.InfoStore);
                            InfoStoreFilter filter = item.InfoStore.GetFilter(itemAsComposite);
                            InfoItemPropertySetCollection nonFilteredPropertySets =
                                itemAsComposite.NonFilteredItemsPropertySets;
                            PropertyMappingDialogs mappingDialogs = Talnelio.Common.Options.OptionPropertyMappingDialogs;

                            foreach (InfoItemPropertySet propSet in itemAsComposite.ChildrenPropertySets)
                            {
                                // Skips sets that describe container items, the item's own
                                // property set when the target is list-like, sets not used by any
                                // unfiltered item when a non-SharePoint source has an active
                                // filter, and sets of non-deployable items.
                                if (propSet.CompositeItemsPropertySet ||           // example: SpecialPropertySet
                                    isTypeIsDocOrImageOrList &&
                                    propSet == item.PropertySet        // examples: list properties
                                    ||
                                    ((infoStoreGenericType != InfoStoreGenericType.SharePoint) && (filter != null) &&
                                     !filter.IsEmpty && (nonFilteredPropertySets.Count > 0) &&
                                     !nonFilteredPropertySets.Contains(propSet))
                                    ||
                                    (IsItemNonDeployable(propSet))
                                    )
                                    continue;

                                // A set is kept when documents are deployed, or when either
                                // mapping dialog flag is off. Example: DeployDocuments false with
                                // both the DocumentProperties and NonDocumentProperties dialogs on
                                // drops the set, and turning either dialog off keeps it.
                                if (options.DeployDocuments || (mappingDialogs & PropertyMappingDialogs.DocumentProperties) == 0
                                    || (mappingDialogs & PropertyMappingDialogs.NonDocumentProperties) == 0)
                                {
                                    propertySets.Add(propSet);
                                }
                            }

                            // deploy also the folder itself if only its children are selected (in the SPS WSS case)
                            if (_deployStructure && type == typeof (SPS2003Folder))
                            {
                                // Only LiveLink and file system sources add the folder's own set.
                                if (infoStoreGenericType == InfoStoreGenericType.LiveLink ||
                                    infoStoreGenericType == InfoStoreGenericType.FileSystem)
                                {
                                    propertySets.Add(item.PropertySet);
                                }
                            }
                        }

                        // Records the item under each set, without duplicates in either
                        // collection.
                        foreach (
                            InfoItemPropertySet set in
                                from set in propertySets
                                select set)
                        {
                            InfoItemCollection collection;
                            if (!matchedPropertySetToItems.TryGetValue(set, out collection))
                            {
                                collection = new InfoItemCollection();
                                matchedPropertySetToItems[set] = collection;
                            }

                            if (!collection.Contains(item))
                                collection.Add(item);

                            if (!matchedPropertySets.Contains(set))
                                matchedPropertySets.Add(set);
                        }

                        // For a folder target whose parent option targets a site or area, the
                        // parent is also affected. Its options therefore receive the mapping, and
                        // its rule mapping files are applied.
                        if (type == typeof (SPS2003Folder))
                        {
                            if (item.Parent != null && this[item.Parent] != null)
                            {
                                Type parentType = this[item.Parent].TargetType;
                                if (SPS2003Wss.IsOrParentOfType(parentType) || SPS2003Area.IsOrParentOfType(parentType))
                                {
                                    // When deploying a folder, if its parent is a site (or an area), then the site 
                                    // will be affected by the mapping.
                                    itemsAffectedByMapping.Add(item.Parent as InfoItem);
                                }
                            }
                        }

                        // The item itself is affected too. Its options get the mapping and
                        // contribute their PropertyMappingFiles.
                        itemsAffectedByMapping.Add(item);

                        // A local breadth-first walk over the descendants of this container,
                        // separate from the main queue. Descendants skipped below are not walked
                        // further.
                        Queue<InfoItem> children = new Queue<InfoItem>(((CompositeInfoItem) item).Children);

                        while (children.Count > 0)
                        {
                            InfoItem child = children.Dequeue();
                            if (child.IsFiltered || child.IsBroken)
                                continue;
                            if (child is SPS2003ListTemplate)
                                continue;

                            if (IsItemNonDeployable(child))
                                continue;

                            // A child container counts as affected before its IDoNotDeployOption
                            // check, so even an excluded child is listed for the mapping. Its own
                            // descendants are then not walked.
                            if (options.DeployChildren && child is CompositeInfoItem)
                            {
                                itemsAffectedByMapping.Add(child);
                                CompositeInfoItem childAsComposite = (CompositeInfoItem) child;

                                if (this[childAsComposite].TargetType == typeof(IDoNotDeployOption))
                                    continue;

                                for (int i = 0, max = childAsComposite.ChildCount; i < max; i++)
                                {
                                    if (!childAsComposite[i].IsFiltered && !childAsComposite[i].IsBroken)
                                        children.Enqueue(childAsComposite[i]);
                                }

                                CompositeDeploymentOptions childOptions = this[childAsComposite];
                                // A child container that does not deploy its documents contributes
                                // no set of its own when it targets nothing (flat), or targets a
                                // folder and comes from LiveLink or a file system.
                                if (childOptions != null && !childOptions.DeployDocuments)
                                {
                                    InfoStoreGenericType childInfoStoreGenericType = InfoStoreUtility.GetInfoStoreGenericType(child.InfoStore);
                                    if (childOptions.TargetType == null ||
                                        (childOptions.TargetType == typeof(SPS2003Folder)
                                        && ((childInfoStoreGenericType == InfoStoreGenericType.LiveLink)
                                        || (childInfoStoreGenericType == InfoStoreGenericType.FileSystem))
                                        )
                                        )
                                        continue;
                                }

                                // Subfolder sets join only for structure deployments that keep the
                                // hierarchy. Documents found in the walk are handled by the branch
                                // below.
                                if (_deployStructure && !options.FlatDeploy)
                                {
                                    InfoItemCollection collection;
                                    if (!matchedPropertySetToItems.TryGetValue(child.PropertySet, out collection))
                                    {
                                        collection = new InfoItemCollection();
                                        matchedPropertySetToItems[child.PropertySet] = collection;
                                    }

                                    collection.Add(child);
                                    if (!matchedPropertySets.Contains(child.PropertySet))
                                        matchedPropertySets.Add(child.PropertySet);
                                }
                            }
                            else if (options.DeployDocuments &&
                                     !(child is CompositeInfoItem))
                            {
                                InfoItemCollection collection;
                                if (!matchedPropertySetToItems.TryGetValue(child.PropertySet, out collection))
                                {
                                    collection = new InfoItemCollection();
                                    matchedPropertySetToItems[child.PropertySet] = collection;
                                }

                                collection.Add(child);
                                if (!matchedPropertySets.Contains(child.PropertySet))
                                    matchedPropertySets.Add(child.PropertySet);
                            }
                        }
                    }
                }
                else
                {
                    // A document selected on its own goes into the target's first children set, so
                    // the target needs at least one such set.
                    propertySetToFolder = _target.ChildrenPropertySets[0];

                    // Each version is added separately because versions may carry different
                    // property sets.
                    foreach (InfoItem version in item.Versions)
                    {
                        InfoItemCollection collection;
                        if (!matchedPropertySetToItems.TryGetValue(version.PropertySet, out collection))
                        {
                            collection = new InfoItemCollection();
                            matchedPropertySetToItems[version.PropertySet] = collection;
                        }

                        if (!collection.Contains(version))
                            collection.Add(version);

                        if (!matchedPropertySets.Contains(version.PropertySet))
                            matchedPropertySets.Add(version.PropertySet);
                    }
                }

                // Containers without a children set, such as a site whose template has no default
                // library, produce no mappings.
                if (propertySetToFolder != null)
                {
                    foreach (InfoItemPropertySet matchedPropertySet in matchedPropertySets)
                    {
                        // Built from the two sets' hash codes, so the same set pair met from
                        // another item or container finds this entry.
                        string key = matchedPropertySet.GetHashCode() + " " + propertySetToFolder.GetHashCode();
                        // Asked of the store before the key check. When the key is already known,
                        // the stored mapping replaces this result below.
                        PropertyMapping mapping =
                            _target.InfoStore.GetPropertyMapper(matchedPropertySet, propertySetToFolder);

                        if (!existingMappings.Contains(key))
                        {
                            // Without a store-provided mapping, a default one is created for the
                            // pair.
                            if (mapping == null)
                            {
                                mapping = _target.InfoStore.CreateDefaultPropertyMapping(matchedPropertySet,
                                                                                         propertySetToFolder);
                            }

                            // A container's rule-assigned content types are copied onto the
                            // mapping, replacing any list already there. Documents selected alone
                            // leave it unchanged.
                            if (item is CompositeInfoItem)
                            {
                                mapping.ContentTypeAddedFromRule = _itemsOptions[((CompositeInfoItem)item)].ContentTypeAddedFromRule;
                            }

                            // Content types named by a rule have their columns added to the target
                            // set before the mapping is stored.
                            if (!ReferenceEquals(mapping.ContentTypeAddedFromRule, null) &&
                                mapping.ContentTypeAddedFromRule.Count > 0)
                            {
                                AddMatchingRuleCTPropertiesToTargetSet(mapping);
                            }

                            _mappings.Add(mapping);
                            existingMappings.Add(key, mapping);
                            // Starts empty, and items are added at the end of the pass for this
                            // set.
                            MappingToSourceItems[mapping] = new InfoItemCollection();
                        }
                        else
                            mapping = existingMappings[key] as PropertyMapping;

                        // Runs for each matched set, whether the mapping is new or reused. Each
                        // affected container's rule files are imported again on each visit.
                        foreach (CompositeInfoItem itemMapped in itemsAffectedByMapping)
                        {
                            if (itemMapped is SPS2003ListTemplate)
                                continue;

                            CompositeDeploymentOptions itemMappedOptions = this[itemMapped];

                            // Empty or null entries are ignored. Each remaining file is imported
                            // into the mapping with that container's AddRequiredTargetProperties
                            // and value-mapping dictionary.
                            for (int i = 0; i < itemMappedOptions.PropertyMappingFiles.Count; i++)
                            {
                                string propertyMappingFile = itemMappedOptions.PropertyMappingFiles[i];
                                if (string.IsNullOrEmpty(propertyMappingFile))
                                    continue;

                                if (!PropertyMappingFileMatchesSourcePropertySet(propertyMappingFile, matchedPropertySet))
                                    continue;

                                // Created on demand so Import can record value mapping files per
                                // property pair for this container. GetValueMappingFiles reads
                                // them later.
                                if (itemMappedOptions.ValueMappingFiles == null)
                                    itemMappedOptions.ValueMappingFiles = new Dictionary<PropertyPair, string>();

                                // This file can be either a generic property mapping file or a specific property mapping file.
                                // Generic Property Mapping File - consists of mapping for a given source target property set.
                                // Specific Property Mapping File - consists mapping between source property to target property.
                                mapping.Import(propertyMappingFile, true, itemMappedOptions.AddRequiredTargetProperties,
                                               itemMappedOptions.ValueMappingFiles);

                                // Marks the mapping as shaped by the rule engine once a file was
                                // imported.
                                mapping.CreatedByRuleEngine = true;
                            }

                            // Each affected container records the mapping once.
                            if (!itemMappedOptions.AffectingPropertyMapping.Contains(mapping))
                                itemMappedOptions.AffectingPropertyMapping.Add(mapping);
                        }

                        // A custom mapping file named after the source store type, such as
                        // "LiveLink Mapping.xml", is looked up in Rules\CustomMappings beside the
                        // entry executable. It is imported after the rule files. Any failure,
                        // including a missing entry assembly, is logged and ignored.
                        try
                        {
                            string name = matchedPropertySet.InfoStore.InfoStoreType.ToString() + " Mapping.xml";
                            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Rules", "CustomMappings", name);
                            if (File.Exists(file))
                            {
                                mapping.Import(file, true, false, null);
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.WriteLine(LogLevel.Debug, this, "Failed to import custom mapping", exception);
                        }

                        // Covered items are appended without duplicates, so a document met from
                        // two paths is listed once.
                        var mappingToSourceItems = (InfoItemCollection)MappingToSourceItems[mapping];
                        InfoItemCollection collectionToCheck;
                        if (matchedPropertySetToItems.TryGetValue(matchedPropertySet, out collectionToCheck))
                        {
                            for (int j = collectionToCheck.Count, k = 0; k < j; k++)
                            {
                                InfoItem itemToCheck = collectionToCheck[k];
                                if (!mappingToSourceItems.Contains(itemToCheck))
                                    mappingToSourceItems.Add(itemToCheck);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extends a mapping's target set with the columns of content types named by a rule, and
        /// acts only for an SPS2003Wss target. Each rule name found among the site's content types
        /// has its eligible fields cloned into TargetSet and its name added as an allowed
        /// ContentType value. Default pairs are then recomputed so the new columns get mapped.
        /// </summary>
        private void AddMatchingRuleCTPropertiesToTargetSet(PropertyMapping mapping)
        {
            SPS2003Wss spWss = Target as SPS2003Wss;

            if (ReferenceEquals(spWss, null))
            {
                return;
            }

            // Matches names that contain an encoded character between other text, such as
            // My_x0020_Field. Such fields are added only when no property with the same display
            // name and type exists either.
            Regex reEncodedCharPattern = new Regex(@".+?_x([0-9A-F]{4})_.+?", RegexOptions.Compiled);

            List<SPS2007ContentType> targetSiteContentTypes = spWss.ContentTypes;
            // The mapping's target set is expected to have a ContentType property, since
            // AddListValue is called on it for each matched content type.
            InfoItemProperty mappingTargetSetCTProperty = mapping.TargetSet["ContentType"];

            foreach (string contentTypeInRule in mapping.ContentTypeAddedFromRule)
            {
                // Ordinal comparison: rule names must match the site's content type names exactly,
                // case included. Unmatched names are skipped without notice.
                SPS2007ContentType targetSPSContentType =
                    targetSiteContentTypes.FirstOrDefault(
                        ct => String.CompareOrdinal(ct.Name, contentTypeInRule) == 0);

                if (ReferenceEquals(targetSPSContentType, null))
                {
                    continue;
                }

                List<InfoItemProperty> fieldsToAdd = new List<InfoItemProperty>();

                foreach (SPS2003InfoItemProperty propertyField in targetSPSContentType.Fields)
                {
                    // Null fields, fields without a group and read-only fields are not added.
                    if (ReferenceEquals(null, propertyField) ||
                        String.IsNullOrEmpty(propertyField.Group) ||
                        propertyField.IsReadOnly)
                    {
                        continue;
                    }

                    // A candidate is a custom column outside the _Hidden group that the target set
                    // does not already hold under the same name and type.
                    if (!propertyField.BuiltInProperty &&
                        !propertyField.Group.Equals("_Hidden") &&
                        !mapping.TargetSet.Properties.Any(
                            propName =>
                            propName.Name.Equals(propertyField.Name) &&
                                propName.SystemType == propertyField.SystemType))
                    {
                        if (!propertyField.Group.Equals(String.Empty))
                        {
                            if (reEncodedCharPattern.IsMatch(propertyField.Name))
                            {
                                if (!mapping.TargetSet.Properties.Any(
                                        propName =>
                                        propName.DisplayName.Equals(propertyField.DisplayName) &&
                                            propName.SystemType == propertyField.SystemType))
                                {
                                    fieldsToAdd.Add(propertyField.Clone());
                                }
                            }
                            else
                            {
                                fieldsToAdd.Add(propertyField.Clone());
                            }
                        }
                    }
                    else if (propertyField.PropertyType == PropertyType.Attachments)
                    {
                        // Fields that fail the test above are still cloned when they are the
                        // attachments property.
                        fieldsToAdd.Add(propertyField.Clone());
                    }
                }

                // Clones are added, so the mapping's target set holds its own copies of the
                // fields.
                if (fieldsToAdd.Count > 0)
                {
                    mapping.TargetSet.AddRange(fieldsToAdd);
                }

                // The content type name becomes an allowed value of the target ContentType
                // property, even when no field was added.
                mappingTargetSetCTProperty.AddListValue(contentTypeInRule);

                // Recomputed after each content type, so pairs for the fields just added are
                // included.
                mapping.AddRange(
                    Target.InfoStore.GetDefaultPropertyPairs(mapping.SourceSet, mapping.TargetSet));
            }
        }

        private bool PropertyMappingFileMatchesSourcePropertySet(string propertyMappingFile, InfoItemPropertySet sourcePropSet)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, this, string.Format("Failed matching property mapping file '{0}' to property set '{1}", propertyMappingFile, sourcePropSet.Name), e );
                return false;
            }
        }


        /// <summary>
        /// Indexer over _itemsOptions. The getter returns null for a null key or for a container
        /// without options, instead of throwing. The setter rejects a null value, and a null key
        /// fails inside ConcurrentDictionary.
        /// </summary>
        public CompositeDeploymentOptions this[CompositeInfoItem item]
        {
            get
            {
                if (item == null)
                    return null;

                CompositeDeploymentOptions result;

                return _itemsOptions.TryGetValue(item, out result) ? result : null;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _itemsOptions[item] = value;
            }
        }

        /// <summary>
        /// Creates options for each selected item. The find-and-replace mapping of the target store
        /// is refreshed first, so the target store must be an SPS2003InfoStore. Afterwards security
        /// is switched off if it is not allowed, since the default and LiveLink branches can turn
        /// the allowance on while running.
        /// </summary>
        public void CreateOptions()
        {
            // The validation text filled in by the refresh is not inspected here.
            string validationResult = "";
            ((SPS2003InfoStore)Target.InfoStore).RefreshFindAndReplaceMappingFromFile(ref validationResult, Talnelio.Common.Options.OptionFindAndReplaceMappingFilePath);
            foreach (InfoItem baseItem in _items)
            {
                CreateOptions(baseItem);
            }

            if (!_allowDeploySecurity)
            {
                _deploySecurity = false;
            }
        }

        /// <summary>
        /// Dispatches one selected item to one option builder. A matching rule set is used when the
        /// rule engine is enabled. Otherwise the item goes to the SPS2003 builder, the LiveLink
        /// builder, or the default builder for other stores. Filtered or broken roots get no
        /// options.
        /// </summary>
        public void CreateOptions(InfoItem baseItem)
        {
            Log.WriteLine(LogLevel.Debug, this, "Started generating deployment options for '{0}'", baseItem.Url);

            if (baseItem.IsFiltered || baseItem.IsBroken)
                return ;

            DeploymentRulesSet ruleSet = null;
            if (Talnelio.Common.Options.OptionRuleEngineInteractionLevel != RuleEngineInteractionLevel.NoRuleEngine)
            {
                ruleSet = GetRulesSet(baseItem.InfoStore);
            }

            if (ruleSet != null)
            {
                CreateOptionsRuleBased(baseItem, ruleSet);
            }
            else if ((baseItem.InfoStore) is SPS2003InfoStore)
            {
                CreateSPS2003Options(baseItem);
            }
            else if (baseItem.InfoStore.InfoStoreType == InfoStoreType.LiveLink)
            {
                CreateLiveLinkOptions(baseItem);
            }
            else
            {
                CreateDefaultOptions(baseItem);
            }

            Log.WriteLine(LogLevel.Debug, this, "Completed generating deployment options for '{0}'", baseItem.Url);
        }

        /// <summary>
        /// Forwards to the overload that keys on the store type.
        /// </summary>
        private DeploymentRulesSet GetRulesSet(InfoStore store)
        {
            return(this.GetRulesSet(store.InfoStoreType));
        }

        /// <summary>
        /// Loads the rule set configured for the source store type. It is returned only when its
        /// StoreType equals that type or is one of the earlier compatible types listed below. Any
        /// failure, including a missing entry, a missing file or a file that does not load as a
        /// DeploymentRulesSet, yields null and sends CreateOptions to the non-rule builders.
        /// </summary>
        private DeploymentRulesSet GetRulesSet(InfoStoreType storeType)
        {
            try
            {
                string RuleSetPath;
                if (RuleSetConverter.ConvertToInfoStoreDictionary(Talnelio.Common.Options.OptionSelectedRuleSets).TryGetValue(storeType, out RuleSetPath))
                {
                    // Relative paths are resolved against the target's project.
                    string ruleSetPath = DeploymentRulesSet.ResolvePath(RuleSetPath, _target.InfoStore.InfoProject);
                    if (!File.Exists(ruleSetPath))
                    {
                        return null;
                    }

                    DeploymentRulesSet ruleSet =
                        (RulesSet.LoadFromFile(Path.GetFullPath(ruleSetPath),
                                               typeof (DeploymentRulesSet),
                                               DeploymentRulesSet.DefaultKnownTypes) as
                         DeploymentRulesSet);

                    // Example: a rule set for SPS2007Online serves an SPS2013Online source, while
                    // one for SPS2013Online does not serve SPS2010Online. SPS2007 rule sets also
                    // serve SPS2010.
                    if (ruleSet.StoreType == storeType ||
                        (ruleSet.StoreType == InfoStoreType.SPS2007 && storeType == InfoStoreType.SPS2010) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2007Online && storeType == InfoStoreType.SPS2010Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2007Online && storeType == InfoStoreType.SPS2013Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2007Online && storeType == InfoStoreType.SPS2015Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2007Online && storeType == InfoStoreType.SPS2016Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2010Online && storeType == InfoStoreType.SPS2013Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2010Online && storeType == InfoStoreType.SPS2015Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2010Online && storeType == InfoStoreType.SPS2016Online) ||
                        (ruleSet.StoreType == InfoStoreType.SPS2013Online && storeType == InfoStoreType.SPS2015Online) ||
                        ruleSet.StoreType == InfoStoreType.SPS2013Online && storeType == InfoStoreType.SPS2016Online)
                    {
                        return ruleSet;
                    }
                }

                return null;
            }
            catch (Exception exception)
            {
                Log.WriteLine(LogLevel.Warning, "Talnelio.DE2.SPS2003.DeployItemsOptions", "Failed getting Rule sets",
                              exception);
                return null;
            }
        }

        /// <summary>
        /// Applies a rule set to one selected item and its container descendants. Version and
        /// existing-item settings are copied into this object, and the version settings also go
        /// into the global options, where they affect the whole run. The rule set then runs for
        /// each container breadth-first. A container for which it stored no options receives one
        /// whose target type is IDoNotDeployOption.
        /// </summary>
        private void CreateOptionsRuleBased(InfoItem baseItem, DeploymentRulesSet ruleSet)
        {
            if (ruleSet.DeployVersions != null)
            {
                // All versions map to -1 in the global option and anything else to 0.
                // ItemVersionsOption gets All or Last to match.
                Talnelio.Common.Options.OptionDeployVersions = ruleSet.DeployVersions.ItemVersions == DeployItemVersions.All ? -1 : 0;
                Talnelio.Common.Options.OptionDeployNumVersions = ruleSet.DeployVersions.NumVersions;
                Talnelio.Common.Options.OptionDeployApprovedVersionsOnly = ruleSet.DeployVersions.OnlyApproved;

                NumVersionsToDeploy = ruleSet.DeployVersions.NumVersions;
                DeployOnlyApprovedVersions = ruleSet.DeployVersions.OnlyApproved;
                ItemVersionsOption = (ruleSet.DeployVersions.ItemVersions == DeployItemVersions.All)
                                          ? ItemVersionsDeployment.All : ItemVersionsDeployment.Last;
            }

            if (ruleSet.ExistingItemsHandling.HasValue)
            {
                HandleExisting = ruleSet.ExistingItemsHandling.Value;
            }

            // The security mapping files named by the rule set replace any earlier values,
            // including with null.
            EntitiesMappingXml = ruleSet.EntitiesMappingXml;
            GroupsMappingXml = ruleSet.GroupsMappingXml;
            RolesMappingXml = ruleSet.RolesMappingXml;

            var q = new Queue<InfoItem>();
            q.Enqueue(baseItem);
            
            while (q.Count > 0)
            {
                var item = q.Dequeue();
                if (item == null || item.IsFiltered || item.IsBroken) continue;
                if (!(item is CompositeInfoItem)) continue;

                var composite = item as CompositeInfoItem;

                // Children are queued before the rule runs on their parent. The queue is first-in
                // first-out, so the parent is still handled first, and rules for a child can read
                // the parent's options.
                for (int i = 0, max = ((CompositeInfoItem)item).ChildCount; i < max; i++)
                {
                    InfoItem child = ((CompositeInfoItem)item)[i];
                    if (child.IsFiltered || child.IsBroken)
                        continue;
                    if (!(child is CompositeInfoItem))
                        continue;

                    q.Enqueue(child);
                }

                // The rule set receives this object and the container. Whatever options it stores
                // for the container remain as stored.
                ruleSet.Execute(this, (CompositeInfoItem) item);

                // Containers that no rule configured are excluded from deployment rather than left
                // without options, so later indexer lookups find an entry.
                if (!_itemsOptions.ContainsKey(composite))
                {
                    var opt = new CompositeDeploymentOptions(this, composite);
                    opt.TargetType = typeof(IDoNotDeployOption);
                    _itemsOptions[composite] = opt;
                }
            }
        }

        /// <summary>
        /// Builds options for stores not handled elsewhere. Root containers take the child type of
        /// the target, using a matching list template when the target is a list. Deeper containers
        /// take the child type of their parent's target type. Site targets get a title, a template
        /// and, under a virtual server, a NewUrl below sites, and a site without a template is
        /// excluded. A null target type means flat deployment.
        /// </summary>
        private void CreateDefaultOptions(InfoItem baseItem)
        {
            bool anySelectedItemFromArea = false;

            // Only the target's ancestor chain is examined here. An area anywhere on it sets the
            // flag.
            InfoItem infoItem = _target;
            while (infoItem != null)
            {
                if (infoItem is SPS2003Area)
                {
                    anySelectedItemFromArea = true;
                }

                infoItem = infoItem.Parent;
            }

            // This only turns the allowance on; nothing here turns it off.
            if (!anySelectedItemFromArea && _target.InfoStore.CanUpdateSecurity)
            {
                _allowDeploySecurity = true;
            }

            // The cast requires the target store to be an SPS2003InfoStore, even though the source
            // may be any store.
            var infoStore = (SPS2003InfoStore) _target.InfoStore;
            var q = new Queue<InfoItem>();
            q.Enqueue(baseItem);

            while (q.Count > 0)
            {
                var item = q.Dequeue();
                if (item == null || item.IsFiltered || item.IsBroken)
                    continue;
                if (!(item is CompositeInfoItem))
                    continue;

                var composite = item as CompositeInfoItem;

                for (int i = 0, max = composite.ChildCount; i < max; i++)
                {
                    var child = composite[i];
                    if (child.IsFiltered || child.IsBroken)
                        continue;
                    if (!(child is CompositeInfoItem))
                        continue;

                    q.Enqueue(child);
                }

                var opt = new CompositeDeploymentOptions(this, composite);

                // A container counts as a root when it has no parent or its parent has no options.
                if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                {
                    SPS2003ListTemplate idealListTemplate = null;
                    SPS2003ListTemplate validListTemplate = null;
                    // For a list target, searches the parent site's supported templates for the
                    // list's own server template, falling back to the first with the same base
                    // type. The chosen template's folder support then decides the child type.
                    if (_target is SPS2003List)
                    {
                        SPS2003List compositeAsList = _target as SPS2003List;
                        foreach (var template in ((SPS2003List)_target).GetParentSite().SupportedListTemplates)
                        {
                            if (compositeAsList.ServerTemplate == template.ServerTemplate)
                            {
                                idealListTemplate = template;
                                break;
                            }

                            if (validListTemplate == null && compositeAsList.BaseType == template.BaseType)
                                validListTemplate = template;
                        }
                    }

                    if (idealListTemplate != null)
                    {
                        opt.TargetType = this.GetChildTypeForTargetType(this._target.GetType(), idealListTemplate);
                    }
                    else if (validListTemplate != null)
                        opt.TargetType = this.GetChildTypeForTargetType(this._target.GetType(), validListTemplate);
                    else
                        opt.TargetType = this.GetChildTypeForTargetType(this._target.GetType(), null);
                }
                else
                {
                    // A parent with a null (flat) target type gives null to its children too. A
                    // list parent passes its list template so that folder support can be checked.
                    opt.TargetType = _itemsOptions[composite.Parent].TargetType == null
                        ? null
                        : this.GetChildTypeForTargetType(
                        _itemsOptions[composite.Parent].TargetType,
                        (_itemsOptions[composite.Parent].TargetType == typeof (SPS2003List))
                            ? _itemsOptions[composite.Parent].ListTemplate
                            : null);
                }

                if (opt.TargetType != null && opt.TargetType.IsSubclassOf(typeof(SPS2003Site)))
                {
                    opt.Title = composite.DisplayName;
                    opt.Description = composite.Description;
                    if (SPS2003Area.IsOrParentOfType(opt.TargetType))
                    {
                        // Areas use the SPSTOPIC#0 template in the option's language.
                        opt.Template = infoStore.GetSiteTemplateByName("SPSTOPIC#0", true, opt.Language.LanguageId);
                    }
                    else
                    {
                        // Takes the first WSS template. When it does not match the option's
                        // language, it is replaced by the first visible template in that language,
                        // and if none exists the first template is kept. Example: the first
                        // template is language 1031, the option is 1033, and a visible 1033
                        // template exists, so that template is used.
                        var templates = infoStore.WssSiteTemplates;
                        var template = templates.FirstOrDefault();

                        if (opt.Language != null && (template == null || template.LanguageID != opt.Language.LanguageId))
                        {
                            foreach (var temp in templates)
                            {
                                if (!temp.IsHidden && temp.LanguageID == opt.Language.LanguageId)
                                {
                                    template = temp;
                                    break;
                                }
                            }
                        }

                        opt.Template = template;
                    }

                    if (_target is SPS2003VirtualServer)
                    {
                        if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                        {
                            // The last URL segment of the source. With no separator, LastIndexOf
                            // returns -1 and the whole URL is used. Example: a/b/team with '/'
                            // gives team, so NewUrl becomes the target URL followed by
                            // /sites/team.
                            var urlInLastLevel = composite.Url.Substring(composite.Url.LastIndexOf(composite.InfoStore.UrlSeparator) + 1);
                            opt.NewUrl = _target.Url + infoStore.UrlSeparator + "sites" + infoStore.UrlSeparator + urlInLastLevel;
                        }
                    }

                    // A site target without a template cannot be created, so the container is
                    // excluded.
                    if (opt.Template == null)
                    {
                        opt.TargetType = typeof(IDoNotDeployOption);
                    }
                }

                opt.DefaultTitle = composite.DisplayName;
                // A null target type is treated as flat deployment.
                opt.FlatDeploy = (opt.TargetType == null);
                opt.DeployChildren = true;
                opt.DeployDocuments = true;
                // Unique permissions follow the source container's own ACL flag.
                opt.UseUniquePermissions = composite.HasACL;

                _itemsOptions[composite] = opt;
            }
        }

        /// <summary>
        /// Builds options for a LiveLink source. Roots get their type from the kind of target: a
        /// root site under a virtual server, a folder or flat deployment under a list or folder,
        /// and under a site a type chosen from the container's numeric itemType property. Deeper
        /// containers derive their type from the parent's option. Sites get a template and, under a
        /// virtual server, a NewUrl, and a site without a template is excluded.
        /// </summary>
        private void CreateLiveLinkOptions(InfoItem baseItem)
        {
            bool anySelectedItemFromArea = false;

            InfoItem infoItem = _target;

            while (infoItem != null)
            {
                if (infoItem is SPS2003Area)
                {
                    anySelectedItemFromArea = true;
                }

                infoItem = infoItem.Parent;
            }

            // As in the default builder, this only switches the allowance on.
            if (!anySelectedItemFromArea && _target.InfoStore.CanUpdateSecurity)
            {
                _allowDeploySecurity = true;
            }

            var infoStore = (SPS2003InfoStore)_target.InfoStore;
            var q = new Queue<InfoItem>();
            q.Enqueue(baseItem);

            while (q.Count > 0)
            {
                var item = q.Dequeue();
                if (item.IsFiltered || item.IsBroken)
                    continue;
                if (!(item is CompositeInfoItem))
                    continue;

                var composite = item as CompositeInfoItem;

                for (int i = 0, max = composite.ChildCount; i < max; i++)
                {
                    var child = composite[i];
                    if (child.IsFiltered || child.IsBroken)
                        continue;
                    if (!(child is CompositeInfoItem))
                        continue;

                    q.Enqueue(child);
                }

                var opt = new CompositeDeploymentOptions(this, composite);
                // Stored before its type is decided. Later assignments change the same object, so
                // the stored entry ends up complete.
                _itemsOptions[composite] = opt;

                if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                {
                    if (_target is SPS2003VirtualServer)
                    {
                        opt.TargetType = typeof (SPS2003RootWss);
                    }
                    else if (_target is SPS2003BaseList || _target is SPS2003Folder)
                    {
                        SPS2003BaseList list;
                        if (_target is SPS2003BaseList)
                            list = _target as SPS2003BaseList;
                        else
                            list = (_target as SPS2003Folder).GetParentList();

                        // Under a document library, containers become folders. Under other lists
                        // they become folders only on stores for which IsInfoStoreTypeSps2007Plus
                        // holds, and are flattened otherwise.
                        if (list.BaseType == (int)SPBaseType.DocumentLibrary)
                        {
                            opt.TargetType = typeof (SPS2003Folder);
                        }
                        else
                        {
                            if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(infoStore.InfoStoreType))
                            {
                                opt.TargetType = typeof (SPS2003Folder);
                            }
                            else
                            {
                                opt.TargetType = null; // in this case FlatDeploy will be true
                            }
                        }
                    }
                    else if (_target is SPS2003Site)
                    {
                        var compositeAsSite = _target as SPS2003Site;
                        // -1 means unknown. The unboxing cast succeeds only for a boxed long. Any
                        // other value type, or a failed read, throws, the exception is swallowed,
                        // and the value stays -1.
                        long itemTypeValue = -1;
                        var itemTypeProperty = composite.PropertySet["itemType"];
                        if (itemTypeProperty != null)
                        {
                            try
                            {
                                itemTypeValue = (long)composite.Properties[itemTypeProperty];
                            }
                            catch
                            {
                            }
                        }

                        // itemType values 201 and 202 become sites, or areas when the target lies
                        // under an area.
                        if (itemTypeValue == 201 || itemTypeValue == 202)
                        {
                            opt.TargetType = anySelectedItemFromArea ? typeof (SPS2003Area) : typeof (SPS2003Wss);
                        }
                        else
                        {
                            // Groups the candidate list templates two ways, by base type and by
                            // server template. Entry [0] is the first such template in the order
                            // GetCreatableLists returned.
                            var idMapping = new OneToListMap<int, SPS2003ListTemplate>();
                            var typeMapping = new OneToListMap<int, SPS2003ListTemplate>();
                            foreach (var template in compositeAsSite.GetCreatableLists())
                            {
                                idMapping.AddValue(template.BaseType, template);
                                typeMapping.AddValue(template.ServerTemplate, template);
                            }

                            // For each recognised itemType, a template with the preferred server
                            // template is taken first, then any template of the preferred base
                            // type. With neither, the target type is cleared, and the fallback
                            // below makes the container a site.
                            if (itemTypeValue == 143 || itemTypeValue == 215) //discussion boards
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.DiscussionBoard))
                                {
                                    // use list
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.DiscussionBoard][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.DiscussionBoard))
                                {
                                    // use discussion board list
                                    opt.ListTemplate = idMapping[(int)SPBaseType.DiscussionBoard][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 204 || itemTypeValue == 205 || itemTypeValue == 210 ||
                                     itemTypeValue == 212)
                                //xml whitepaper + dtc + custom repository + site col repository
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.Tasks))
                                {
                                    // use document library template
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.Tasks][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.GenericList))
                                {
                                    // use docuemtn library
                                    opt.ListTemplate = idMapping[(int)SPBaseType.GenericList][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 207 || itemTypeValue == 209) // pictures + report library
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.Announcements))
                                {
                                    // use doc lib template
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.Announcements][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.GenericList))
                                {
                                    // use doc lib
                                    opt.ListTemplate = idMapping[(int)SPBaseType.GenericList][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 136) // holidays list
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.DocumentLibrary))
                                {
                                    // use custom list template
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.DocumentLibrary][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.DocumentLibrary))
                                {
                                    // use custom list
                                    opt.ListTemplate = idMapping[(int)SPBaseType.DocumentLibrary][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 0 && _generateAdvancedDeployOptions)
                            {
                                // Collects the distinct itemType values of all descendants, not
                                // only the direct children. Exactly one value picks the library or
                                // links pairing below, and two to four values pick one only when
                                // they all belong to one group. An empty result reaches the second
                                // test, where TrueForAll over nothing is true, so a container with
                                // no readable itemType below it becomes a document library.
                                var childrenValues = GetListOfValues(composite.Children, "itemType", true);
                                var forTypeMapping = -1;
                                var forIdMapping = -1;

                                if (childrenValues.Count == 1)
                                {
                                    if ((long)childrenValues[0] == 0)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.DocumentLibrary;
                                        forIdMapping = (int)SPBaseType.DocumentLibrary;
                                    }
                                    else if ((long)childrenValues[0] == 140 || (long)childrenValues[0] == 1)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.Links;
                                        forIdMapping = (int)SPBaseType.GenericList;
                                    }
                                    else if ((long)childrenValues[0] == 136 ||
                                             (long)childrenValues[0] == 144 ||
                                             (long)childrenValues[0] == 145)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.DocumentLibrary;
                                        forIdMapping = (int)SPBaseType.DocumentLibrary;
                                    }
                                }
                                else if (childrenValues.Count <= 4)
                                {
                                    // Example: values {0, 144} give a document library, and {1,
                                    // 140} give a links list. {0, 1} match neither group, so no
                                    // template is chosen here.
                                    bool allAreCommonListTemplates =
                                        childrenValues.TrueForAll(
                                            value => value is Int64 &&
                                                       ((Int64) value == 0 ||
                                                        (Int64) value == 136 ||
                                                        (Int64) value == 144 ||
                                                        (Int64) value == 145));

                                    bool allAreCommonDocLibraryTemplates =
                                        childrenValues.TrueForAll(
                                            value => value is Int64 && ((Int64) value == 1 || (Int64) value == 140));

                                    if (allAreCommonListTemplates)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.DocumentLibrary;
                                        forIdMapping = (int)SPBaseType.DocumentLibrary;
                                    }
                                    else if (allAreCommonDocLibraryTemplates)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.Links;
                                        forIdMapping = (int)SPBaseType.GenericList;
                                    }
                                }

                                // Both variables are set together, so either test is enough.
                                if (forTypeMapping != -1 || forIdMapping != -1)
                                {
                                    opt.TargetType = typeof (SPS2003List);

                                    if (typeMapping.HasValues(forTypeMapping))
                                    {
                                        // use custom list template
                                        opt.ListTemplate = typeMapping[forTypeMapping][0];
                                    }
                                    else if (idMapping.HasValues(forIdMapping))
                                    {
                                        // use custom list
                                        opt.ListTemplate = idMapping[forIdMapping][0];
                                    }
                                    else
                                    {
                                        opt.TargetType = null;
                                    }
                                }
                            }

                            // A container still without a list type becomes a site, or an area
                            // under an area target.
                            if (opt.TargetType == null || opt.TargetType == typeof (IDoNotDeployOption))
                                opt.TargetType = anySelectedItemFromArea ? typeof (SPS2003Area) : typeof (SPS2003Wss);
                        }
                    }
                 
                }
                else
                {
                    // The parent's entry exists here, since the root test failed. Parents of a
                    // target type not listed below leave the new option's TargetType as the
                    // constructor set it.
                    var compositeParentOptions = _itemsOptions[composite.Parent];
                    if (compositeParentOptions.TargetType == typeof (SPS2003List) ||
                        compositeParentOptions.TargetType == typeof (SPS2003DocumentLibrary) ||
                        compositeParentOptions.TargetType == typeof (SPS2003ImageLibrary))
                    {
                        int baseType = 0; // Can be 0 or 1.
                        if (compositeParentOptions.ListTemplate is SPS2003ListTemplate)
                            baseType = ((SPS2003ListTemplate) compositeParentOptions.ListTemplate).BaseType;
                        else if (compositeParentOptions.ListTemplate is SPS2003SiteTemplateList)
                            baseType = ((SPS2003SiteTemplateList) compositeParentOptions.ListTemplate).BaseType;

                        // A document library parent makes the container a folder. Other list
                        // parents do so only on stores for which IsInfoStoreTypeSps2007Plus holds,
                        // and otherwise the container is flattened.
                        if (baseType == (int)SPBaseType.DocumentLibrary)
                            opt.TargetType = typeof (SPS2003Folder);
                        else
                        {
                            if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(infoStore.InfoStoreType))
                            {
                                opt.TargetType = typeof(SPS2003Folder);
                            }
                            else
                                opt.TargetType = null; // in this case FlatDeploy will be true
                        }
                    }
                    else if (compositeParentOptions.TargetType == typeof (SPS2003Folder))
                    {
                        opt.TargetType = typeof (SPS2003Folder);
                    }
                    else if (compositeParentOptions.TargetType == typeof (SPS2003Wss) ||
                             compositeParentOptions.TargetType == typeof (SPS2003RootWss) ||
                             compositeParentOptions.TargetType == typeof (SPS2003Area))
                    {
                        // Containers under a site use the creatable lists of the parent's site
                        // template, including root-site lists when the parent is a root site.
                        SPS2003SiteTemplate template = compositeParentOptions.Template;
                        long itemTypeValue = -1;
                        var itemTypeProperty = composite.PropertySet["itemType"];
                        if (itemTypeProperty != null)
                        {
                            try
                            {
                                itemTypeValue = (long)composite.Properties[itemTypeProperty];
                            }
                            catch
                            {
                            }
                        }

                        if (itemTypeValue == 201 || itemTypeValue == 202)
                        {
                            opt.TargetType = anySelectedItemFromArea ? typeof(SPS2003Area) : typeof(SPS2003Wss);
                        }
                        else
                        {
                            var idMapping = new OneToListMap<int, SPS2003SiteTemplateList>();
                            var typeMapping = new OneToListMap<int, SPS2003SiteTemplateList>();
                            foreach (var list in template.GetCreatableLists(compositeParentOptions.TargetType == typeof(SPS2003RootWss)))
                            {
                                idMapping.AddValue(list.BaseType, list);
                                typeMapping.AddValue(list.Type, list);
                            }

                            if (itemTypeValue == 143 || itemTypeValue == 215) // discussion boards
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.DiscussionBoard))
                                {
                                    // use list
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.DiscussionBoard][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.DiscussionBoard))
                                {
                                    // use discussion board list
                                    opt.ListTemplate = idMapping[(int)SPBaseType.DiscussionBoard][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 204 || itemTypeValue == 205 || itemTypeValue == 210 ||
                                     itemTypeValue == 212)
                                // xml whitepaper + dtc + custom repository + site col repository
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.Tasks))
                                {
                                    // use document library template
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.Tasks][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.GenericList))
                                {
                                    // use docuemtn library
                                    opt.ListTemplate = idMapping[(int)SPBaseType.GenericList][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 207 || itemTypeValue == 209) // pictures + report library
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.Announcements))
                                {
                                    // use doc lib template
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.Announcements][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.GenericList))
                                {
                                    // use doc lib
                                    opt.ListTemplate = idMapping[(int)SPBaseType.GenericList][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 136) // holidays list
                            {
                                opt.TargetType = typeof (SPS2003List);
                                if (typeMapping.HasValues((int)SPListTemplateType.DocumentLibrary))
                                {
                                    // use custom list template
                                    opt.ListTemplate = typeMapping[(int)SPListTemplateType.DocumentLibrary][0];
                                }
                                else if (idMapping.HasValues((int)SPBaseType.DocumentLibrary))
                                {
                                    // use custom list
                                    opt.ListTemplate = idMapping[(int)SPBaseType.DocumentLibrary][0];
                                }
                                else
                                {
                                    opt.TargetType = null;
                                }
                            }
                            else if (itemTypeValue == 0 && _generateAdvancedDeployOptions)
                            {
                                // The same descendant-based choice as for root containers,
                                // including the empty-result case that ends in a document library.
                                var childrenValues = GetListOfValues(composite.Children, "itemType", true);
                                var forTypeMapping = -1;
                                var forIdMapping = -1;

                                if (childrenValues.Count == 1)
                                {
                                    if ((long) childrenValues[0] == 0)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.DocumentLibrary;
                                        forIdMapping = (int)SPBaseType.DocumentLibrary;
                                    }
                                    else if ((long) childrenValues[0] == 140 || (long) childrenValues[0] == 1)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.Links;
                                        forIdMapping = (int)SPBaseType.GenericList;
                                    }
                                    else if ((long) childrenValues[0] == 136 ||
                                             (long) childrenValues[0] == 144 ||
                                             (long) childrenValues[0] == 145)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.DocumentLibrary;
                                        forIdMapping = (int)SPBaseType.DocumentLibrary;
                                    }
                                }
                                else if (childrenValues.Count <= 4)
                                {
                                    bool allAreCommonListTemplates =
                                        childrenValues.TrueForAll(
                                            value => value is Int64 &&
                                                       ((Int64) value == 0 ||
                                                        (Int64) value == 136 ||
                                                        (Int64) value == 144 ||
                                                        (Int64) value == 145));

                                    bool allAreCommonDocLibraryTemplates =
                                        childrenValues.TrueForAll(
                                            value => value is Int64 && ((Int64) value == 1 || (Int64) value == 140));

                                    if (allAreCommonListTemplates)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.DocumentLibrary;
                                        forIdMapping = (int)SPBaseType.DocumentLibrary;
                                    }
                                    else if (allAreCommonDocLibraryTemplates)
                                    {
                                        forTypeMapping = (int)SPListTemplateType.Links;
                                        forIdMapping = (int)SPBaseType.GenericList;
                                    }
                                }

                                if (forTypeMapping != -1 || forIdMapping != -1)
                                {
                                    opt.TargetType = typeof (SPS2003List);

                                    if (typeMapping.HasValues(forTypeMapping))
                                    {
                                        // use custom list template
                                        opt.ListTemplate = typeMapping[forTypeMapping][0];
                                    }
                                    else if (idMapping.HasValues(forIdMapping))
                                    {
                                        // use custom list
                                        opt.ListTemplate = idMapping[forIdMapping][0];
                                    }
                                    else
                                    {
                                        opt.TargetType = null;
                                    }
                                }
                            }

                            // The same fallback to a site or area as for roots.
                            if (opt.TargetType == null || opt.TargetType == typeof (IDoNotDeployOption))
                                opt.TargetType = anySelectedItemFromArea ? typeof (SPS2003Area) : typeof (SPS2003Wss);
                        }
                    }
                }

                // Title and description are copied for each LiveLink container, whatever its
                // target type.
                opt.Title = composite.DisplayName;
                opt.Description = composite.Description;

                if (opt.TargetType != null && opt.TargetType.IsSubclassOf(typeof (SPS2003Site)))
                {
                    if (SPS2003Area.IsOrParentOfType(opt.TargetType))
                    {
                        opt.Template = infoStore.GetSiteTemplateByName("SPSTOPIC#0", true, opt.Language.LanguageId);
                    }
                    else
                    {
                        var templates = infoStore.WssSiteTemplates;
                        var template = templates.FirstOrDefault();

                        if (opt.Language != null && (template == null || template.LanguageID != opt.Language.LanguageId))
                        {
                            foreach (var temp in templates)
                            {
                                if (!temp.IsHidden && temp.LanguageID == opt.Language.LanguageId)
                                {
                                    template = temp;
                                    break;
                                }
                            }
                        }

                        opt.Template = template;
                    }

                    if (_target is SPS2003VirtualServer)
                    {
                        if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                        {
                            var urlInLastLevel =
                                composite.Url.Substring(composite.Url.LastIndexOf(composite.InfoStore.UrlSeparator) + 1);
                            // With included paths configured, the path whose name (trimmed with
                            // StringSplits.Slash, plus a trailing slash) compares equal to sites/
                            // supplies the path segment. string.Compare here is case-sensitive and
                            // culture-aware. Example: a path named /sites/ trims to sites and
                            // matches.
                            if (((SPS2003VirtualServer) _target).IncludedPaths.Length != 0)
                            {
                                var include =
                                    Array.Find(((SPS2003VirtualServer) _target).IncludedPaths,
                                               prefix =>
                                               string.Compare(prefix.Name.Trim(StringSplits.Slash) + "/", "sites/") == 0);
                                if (include == null)
                                {
                                    opt.NewUrl = _target.Url + infoStore.UrlSeparator + "sites" +
                                                 infoStore.UrlSeparator + urlInLastLevel;
                                }
                                else
                                {
                                    opt.NewUrl = _target.Url + infoStore.UrlSeparator + include.Name.Trim(StringSplits.Slash) +
                                                 infoStore.UrlSeparator + urlInLastLevel;
                                }
                            }
                            else
                            {
                                opt.NewUrl = _target.Url + infoStore.UrlSeparator + "sites" +
                                             infoStore.UrlSeparator + urlInLastLevel;
                            }
                        }
                    }

                    if (opt.Template == null)
                    {
                        opt.TargetType = typeof (IDoNotDeployOption);
                    }
                }

                // Set for each container. FlatDeploy again follows a null target type.
                opt.DefaultTitle = composite.DisplayName;
                opt.FlatDeploy = (opt.TargetType == null);
                opt.DeployChildren = true;
                opt.DeployDocuments = true;
                opt.UseUniquePermissions = composite.HasACL;
            }
        }

        /// <summary>
        /// Collects the distinct values of the named property over items and, when recursive, over
        /// their descendants that are not deleted, broken or filtered, breadth-first. The top-level
        /// items are not checked for those flags. Values are compared with Equals, so equal boxed
        /// numbers of the same type count once. Example: children with itemType 0, 0 and 144 give
        /// [0, 144].
        /// </summary>
        private static List<object> GetListOfValues(IEnumerable<InfoItem> items, string propertyName, bool recursive)
        {
            List<object> values = new List<object>();
            Queue<InfoItem> queue = new Queue<InfoItem>(items);
            // Caches the property resolved for the previous item, so items sharing a property set
            // reuse it without a name lookup.
            InfoItemProperty propertyToValues = null;
            while (queue.Count > 0)
            {
                InfoItem infoItem = queue.Dequeue();

                object value = null;

                // If the read with the cached property fails or yields null, the property is
                // looked up again by name in this item's own property set.
                if (propertyToValues != null)
                {
                    try
                    {
                        value = infoItem.Properties[propertyToValues];
                    }
                    catch
                    {
                    }
                }

                if (value == null)
                {
                    // Replaced even by null, so an item without the property clears the cache for
                    // the next one.
                    propertyToValues = infoItem.PropertySet[propertyName];

                    try
                    {
                        if (propertyToValues != null) value = infoItem.Properties[propertyToValues];
                    }
                    catch
                    {
                    }
                }

                if (value != null && !values.Contains(value))
                {
                    values.Add(value);
                }

                if (recursive && infoItem is CompositeInfoItem)
                {
                    foreach (InfoItem subItem in (CompositeInfoItem)infoItem)
                    {
                        if (subItem.IsDeleted || subItem.IsBroken || subItem.IsFiltered)
                            continue;

                        queue.Enqueue(subItem);
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// Builds options for an SPS2003 source. Template mapping files beside the executable steer
        /// site and list template choice, and source languages are matched to the target's
        /// languages by id. Sites become root sites, sites or areas. Lists get a list template and
        /// a NewUrl unless they are catalog or user-information lists. Folders follow their parent,
        /// and other containers take the child type of their parent or of the target.
        /// </summary>
        private void CreateSPS2003Options(InfoItem baseItem)
        {
            SiteTemplateMapping siteTemplatesMap = null;
            ListTemplateMapping listTemplatesMap = null;

            try
            {
                // Both maps read the same file and fail independently. A failed load leaves that
                // map null, and its choices are not used.
                siteTemplatesMap = new SiteTemplateMapping(Utils.GetExeFilePath() + "\\TemplatesMapping.xml");
            }
            catch
            {
            }

            try
            {
                listTemplatesMap = new ListTemplateMapping(Utils.GetExeFilePath() + "\\TemplatesMapping.xml");
            }
            catch
            {
            }

            var infoStore = (SPS2003InfoStore) _target.InfoStore;
            char urlSeparator = infoStore.UrlSeparator;
            var q = new Queue<InfoItem>();
            q.Enqueue(baseItem);
            bool isTargetFromAnArea = false;

            // The target's area ancestry is checked only for SPS2007Online stores. For other
            // stores isTargetFromAnArea stays false.
            if (infoStore.InfoStoreType == InfoStoreType.SPS2007Online)
            {
                for (InfoItem infoItem = _target; infoItem != null; infoItem = infoItem.Parent)
                {
                    if (infoItem is SPS2003Area)
                    {
                        isTargetFromAnArea = true;
                    }
                }
            }

            // Target languages by id. A later language with the same id replaces an earlier one.
            Dictionary<int, SPS2003Language> languages = new Dictionary<int, SPS2003Language>();

            foreach (SPS2003Language lang in ((SPS2003InfoStore) _target.InfoStore).LanguageCollection)
            {
                languages[lang.LanguageId] = lang;
            }

            while (q.Count > 0)
            {
                var item = q.Dequeue();

                // List template items are skipped and get no options, and their children are not
                // walked.
                if (item.IsFiltered || item.IsBroken || !(item is CompositeInfoItem) || item is SPS2003ListTemplate)
                    continue;


                var composite = item as CompositeInfoItem;
                for (int i = 0, max = composite.ChildCount; i < max; i++)
                {
                    var child = composite[i];
                    if (child.IsFiltered || child.IsBroken)
                        continue;
                    if (!(child is CompositeInfoItem))
                        continue;

                    q.Enqueue(child);
                }

                // Each option is stored only after the type-specific branch below finishes.
                var opt = new CompositeDeploymentOptions(this, composite);
                if (composite as SPS2003Site != null)
                {
                    // Roots under a virtual server become root sites. Other roots, and children of
                    // deployed sites, become sites or areas. A site under an excluded parent is
                    // excluded too.
                    if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                    {
                        if (_target is SPS2003VirtualServer)
                        {
                            opt.TargetType = typeof (SPS2003RootWss);
                        }
                        else
                        {
                            opt.TargetType = isTargetFromAnArea ? typeof (SPS2003Area) : typeof (SPS2003Wss);
                        }
                    }
                    else if (_itemsOptions[composite.Parent].TargetType == typeof (IDoNotDeployOption))
                    {
                        opt.TargetType = typeof (IDoNotDeployOption);
                    }
                    else
                    {
                        opt.TargetType = isTargetFromAnArea ? typeof (SPS2003Area) : typeof (SPS2003Wss);
                    }

                    opt.Title = item.DisplayName;
                    opt.DefaultTitle = item.DisplayName;
                    opt.Description = item.Description;

                    SPS2003Language languageEquivalent;

                    // The source language is kept only when the target offers the same language
                    // id. Otherwise opt.Language keeps its initial value.
                    if ((item as SPS2003Site) != null &&
                        (item as SPS2003Site).Language != null &&
                        languages.TryGetValue((item as SPS2003Site).Language.LanguageId, out languageEquivalent))
                    {
                        opt.Language = languageEquivalent;
                    }

                    if (SPS2003Area.IsOrParentOfType(opt.TargetType))
                    {
                        opt.Template = infoStore.GetSiteTemplateByName("SPSTOPIC#0", true, opt.Language.LanguageId);
                    }
                    else
                    {
                        IEnumerable<SPS2003SiteTemplate> templates = infoStore.SiteTemplates;
                        SPS2003SiteTemplate template = null;

                        if (siteTemplatesMap != null)
                        {
                            // STS#0 sites are looked up with id 0, so a mapping entry with
                            // SourceId 0 controls them. Other sites use their TemplateId.
                            int sourceId = ((SPS2003Site) composite).TemplateId;
                            if (((SPS2003Site) composite).TemplateName == "STS#0")
                                sourceId = 0;
                            template = siteTemplatesMap.GetBestMatch(sourceId, (uint) opt.Language.LanguageId, templates);
                        }
                        // Without a result from the map, the first template in the option's
                        // language is used, or the first template overall when no visible template
                        // matches.
                        if (template == null)
                        {
                            template = templates.FirstOrDefault();

                            if (opt.Language != null && (template == null || template.LanguageID != opt.Language.LanguageId))
                            {
                                foreach (SPS2003SiteTemplate temp in templates)
                                {
                                    if (!temp.IsHidden && temp.LanguageID == opt.Language.LanguageId)
                                    {
                                        template = temp;
                                        break;
                                    }
                                }
                            }
                        }

                        opt.Template = template;
                    }

                    if (_target is SPS2003VirtualServer)
                    {
                        if (item.Parent == null || !_itemsOptions.ContainsKey(item.Parent))
                        {
                            // For a top-level site under a virtual server, NewUrl is the target
                            // URL, the separator, sites, the separator and the last source URL
                            // segment.
                            var url = item.Url.Substring(item.Url.LastIndexOf(item.InfoStore.UrlSeparator) + 1);
                            opt.NewUrl = _target.Url + urlSeparator + "sites" + urlSeparator + url;
                        }
                    }

                    if (opt.Template == null)
                    {
                        opt.TargetType = typeof (IDoNotDeployOption);
                    }
                }
                else if (item as SPS2003DocumentLibrary != null || item is SPS2003ImageLibrary ||
                         item as SPS2003List != null ||
                         item is SPS2003AreaListing)
                {
                    // Lists default to SPS2003List. The branches below may change or exclude them.
                    opt.Title = item.DisplayName;
                    opt.DefaultTitle = item.DisplayName;
                    opt.TargetType = typeof (SPS2003List);
                    opt.Description = item.Description;

                    // language is always determined by site, not list
                    var site = ((SPS2003Folder) composite).GetParentSite();
                    SPS2003Language languageEquivalent;

                    if (site.Language != null &&
                        languages.TryGetValue(site.Language.LanguageId, out languageEquivalent))
                    {
                        opt.Language = languageEquivalent;
                    }

                    // Catalog lists and the user information list are excluded.
                    if (((SPS2003BaseList) composite).ServerTemplate == (int)SPListTemplateType.ListTemplateCatalog ||
                        ((SPS2003BaseList) composite).ServerTemplate == (int)SPListTemplateType.MasterPageCatalog ||
                        ((SPS2003BaseList) composite).ServerTemplate == (int)SPListTemplateType.UserInformation ||
                        ((SPS2003BaseList) composite).ServerTemplate == (int)SPListTemplateType.WebPartCatalog ||
                        ((SPS2003BaseList) composite).ServerTemplate == (int)SPListTemplateType.WebTemplateCatalog
                        )
                    {
                        opt.TargetType = typeof (IDoNotDeployOption);
                    }
                    else if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                    {
                        // A list placed directly on a virtual server becomes a root site of its
                        // own, with a WSS template chosen by language and a NewUrl under sites.
                        if (_target is SPS2003VirtualServer)
                        {
                            opt.TargetType = typeof (SPS2003RootWss);
                            IEnumerable<SPS2003SiteTemplate> templates = infoStore.WssSiteTemplates;
                            SPS2003SiteTemplate template = templates.FirstOrDefault();

                            if (opt.Language != null &&
                                (template == null || template.LanguageID != opt.Language.LanguageId))
                            {
                                foreach (SPS2003SiteTemplate temp in templates)
                                {
                                    if (!temp.IsHidden && temp.LanguageID == opt.Language.LanguageId)
                                    {
                                        template = temp;
                                        break;
                                    }
                                }
                            }

                            opt.Template = template;
                            var url = item.Url.Substring(item.Url.LastIndexOf(item.InfoStore.UrlSeparator) + 1);
                            opt.NewUrl = _target.Url + urlSeparator + "sites" + urlSeparator + url;
                            if (opt.Template == null)
                            {
                                opt.TargetType = typeof (IDoNotDeployOption);
                            }
                        }
                        else if (_target is SPS2003Site)
                        {
                            // Tries the mapping file first, then GetValidListTemplate over the
                            // lists the target site can create for the list's base type. Errors
                            // are logged and leave ListTemplate null.
                            try
                            {
                                if (listTemplatesMap != null)
                                {
                                    opt.ListTemplate =
                                        listTemplatesMap.GetBestMatch(
                                            ((SPS2003BaseList) composite).ServerTemplate,
                                            ((SPS2003Site) _target).GetCreatableLists(((SPS2003BaseList) composite).BaseType)
                                        );
                                }
                                if (opt.ListTemplate == null)
                                {
                                    opt.ListTemplate = GetValidListTemplate((SPS2003Site)_target, ((SPS2003BaseList)composite));
                                }
                            }
                            catch (Exception exception)
                            {
                                Log.WriteLine(LogLevel.Debug, this,
                                              "CreateSPS2003Options(): Failed getting list templates of site {0}",
                                              _target.DisplayName, exception);
                            }

                            // With no template, a list that is not a document library is excluded.
                            // A document library is deployed as whatever GetChildTypeForTargetType
                            // returns for the target's type.
                            if (opt.ListTemplate == null)
                            {
                                if (composite as SPS2003BaseList != null && (composite as SPS2003BaseList).BaseType != (int)SPBaseType.DocumentLibrary)
                                {
                                    opt.TargetType = typeof (IDoNotDeployOption);
                                }
                                else
                                {
                                    opt.TargetType = this.GetChildTypeForTargetType(_target.GetType());
                                }
                            }
                        }
                        else if (_target is SPS2003Folder)
                        {
                            // Under a folder target, a list becomes a folder.
                            opt.TargetType = typeof (SPS2003Folder);
                        }
                    }
                    else if (_itemsOptions[composite.Parent].TargetType == typeof (IDoNotDeployOption))
                    {
                        opt.TargetType = typeof (IDoNotDeployOption);
                    }
                    else if (_itemsOptions[composite.Parent].TargetType.IsSubclassOf(typeof (SPS2003Site)))
                    {
                        // Under a site option, templates come from the parent's site template. Its
                        // Lists feed the mapping file, and then GetValidListTemplate runs, with
                        // root-site lists when the parent's type implements ISPS2003RootSite.
                        try
                        {
                            if (listTemplatesMap != null)
                            {
                                opt.ListTemplate =
                                    listTemplatesMap.GetBestMatch(
                                        ((SPS2003BaseList) composite).ServerTemplate,
                                        _itemsOptions[composite.Parent].Template.Lists);
                            }
                            if (opt.ListTemplate == null)
                            {
                                opt.ListTemplate =
                                    GetValidListTemplate(
                                        _itemsOptions[composite.Parent].Template,
                                        ((SPS2003BaseList) composite),
                                        _itemsOptions[composite.Parent].TargetType.GetInterface("ISPS2003RootSite") !=
                                        null);
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.WriteLine(LogLevel.Debug, this,
                                          "CreateSPS2003Options(): Failed getting list templates of site template {0}",
                                          _itemsOptions[composite.Parent].Template.Title, exception);
                        }

                        if (opt.ListTemplate == null)
                        {
                            // With no list template, the list is deployed as the child type of its
                            // parent site instead.
                            opt.TargetType = this.GetChildTypeForTargetType(_itemsOptions[composite.Parent].TargetType);
                        }
                    }
                    else
                    {
                        // Any other parent target type is treated as unexpected and aborts option
                        // creation.
                        throw new Talnelio.DE2.Common.DEUnexpectedException();
                    }

                    // A template that cannot hold folders makes the list flat.
                    if (opt.ListTemplate is SPS2003ListTemplate && !((SPS2003ListTemplate) opt.ListTemplate).CanSupportFolders)
                    {
                        opt.FlatDeploy = true;
                    }
                    else if (opt.ListTemplate is SPS2003SiteTemplateList &&
                             !((SPS2003SiteTemplateList) opt.ListTemplate).CanSupportFolders)
                    {
                        opt.FlatDeploy = true;
                    }

                    // Auto-created lists get no NewUrl here. For other lists NewUrl is built from
                    // the parent's NewUrl (or the target URL for a root), the folder part of the
                    // template's relative path, and a name made legal for the target container.
                    // Example: template path Lists/Tasks, parent NewUrl sites/a, and source name
                    // Tasks left unchanged by GetLegalURLForItem give sites/a/Lists/Tasks.
                    if (opt.ListTemplate != null)
                    {
                        string relativeUrl = "";
                        bool listTemplateAutoCreated = false;

                        if (opt.ListTemplate is SPS2003ListTemplate)
                        {
                            relativeUrl = ((SPS2003ListTemplate) opt.ListTemplate).RelativePath;
                            listTemplateAutoCreated = (opt.ListTemplate as SPS2003ListTemplate).IsAutomaticallyCreated;
                        }
                        else if (opt.ListTemplate is SPS2003SiteTemplateList)
                        {
                            relativeUrl = ((SPS2003SiteTemplateList) opt.ListTemplate).Url;
                            listTemplateAutoCreated = (opt.ListTemplate as SPS2003SiteTemplateList).AutoCreated;
                        }

                        if (!listTemplateAutoCreated)
                        {
                            // A path without a separator gives an empty prefix, so the list lands
                            // directly under the prefix URL.
                            int urlSeparatorPos = relativeUrl.LastIndexOf(urlSeparator);

                            string urlPrefix = (urlSeparatorPos >= 0)
                                                   ? (relativeUrl.Substring(0, urlSeparatorPos) + urlSeparator)
                                                   : string.Empty;


                            string urlOfLastLevel =
                                item.Url.Substring(item.Url.LastIndexOf(item.InfoStore.UrlSeparator) + 1);


                            var prefixToUse =
                                this[composite.Parent] != null ? this[composite.Parent].NewUrl : Target.Url;

                            // ensure that item name doesn't collide with an existing name in target container
                            var legalUrl = item.InfoStore.GetLegalURLForItem(opt.TargetType, _target, urlOfLastLevel, true, this, opt, prefixToUse, this[composite.Parent] != null);

                            string newUrl = prefixToUse + urlSeparator + urlPrefix + legalUrl;
                            opt.NewUrl = newUrl;
                        }
                    }
                }
                else if (composite is SPS2003Folder)
                {
                    // A root folder becomes a folder under a folder target or under a list that
                    // can hold folders. It becomes a root site under a virtual server, and a site
                    // or area otherwise.
                    if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                    {
                        if (_target is SPS2003Folder || (_target is SPS2003BaseList && ((SPS2003BaseList) _target).CanSupportFolders))
                        {
                            opt.TargetType = typeof (SPS2003Folder);
                        }
                        else if (_target is SPS2003VirtualServer)
                        {
                            opt.TargetType = typeof (SPS2003RootWss);
                        }
                        else
                        {
                            opt.TargetType = isTargetFromAnArea ? typeof (SPS2003Area) : typeof (SPS2003Wss);
                        }
                    }
                    else
                    {
                        var parentOpt = _itemsOptions[composite.Parent];
                        var parentSPS2003TargetType = parentOpt.TargetType;

                        // Children follow their parent. Excluded stays excluded, a folder parent
                        // or a folder-capable list gives a folder, a list without folder support
                        // excludes the folder, and any other parent type gives a site.
                        if (parentSPS2003TargetType == typeof (IDoNotDeployOption))
                        {
                            opt.TargetType = typeof (IDoNotDeployOption);
                        }
                        else if (parentSPS2003TargetType == typeof (SPS2003Folder))
                        {
                            opt.TargetType = typeof (SPS2003Folder);
                        }
                        else if (parentSPS2003TargetType.IsSubclassOf(typeof (SPS2003BaseList)))
                        {
                            // parent is a sps2003 doclibrary/list
                            if (parentOpt.ListTemplate is SPS2003ListTemplate &&
                                ((SPS2003ListTemplate) parentOpt.ListTemplate).CanSupportFolders)
                            {
                                opt.TargetType = typeof (SPS2003Folder);
                            }
                            else if (parentOpt.ListTemplate is SPS2003SiteTemplateList &&
                                     ((SPS2003SiteTemplateList) parentOpt.ListTemplate).CanSupportFolders)
                            {
                                opt.TargetType = typeof (SPS2003Folder);
                            }
                            else
                            {
                                opt.TargetType = typeof (IDoNotDeployOption);
                            }
                        }
                        else
                        {
                            opt.TargetType = typeof (SPS2003Wss);
                        }
                    }

                    // Folders get only a default title, and FlatDeploy is explicitly false.
                    opt.DefaultTitle = item.DisplayName;

                    opt.FlatDeploy = false;
                }
                else
                {
                    // A top-level container of any other kind takes the target's child type.
                    if (composite.Parent == null || !_itemsOptions.ContainsKey(composite.Parent))
                    {
                        // Takes the child type of the target, or of the parent's target type.
                        // GetChildTypeForTargetType throws for types it does not know.
                        opt.TargetType = this.GetChildTypeForTargetType(this._target.GetType());
                    }
                    else
                    {
                        opt.TargetType = this.GetChildTypeForTargetType(_itemsOptions[composite.Parent].TargetType);
                    }

                    // Site results get a title, description, template and virtual-server URL as in
                    // the site branch, but without the template mapping file.
                    if (opt.TargetType != null && opt.TargetType.IsSubclassOf(typeof (SPS2003Site)))
                    {
                        opt.Title = item.DisplayName;
                        opt.Description = item.Description;

                        if (SPS2003Area.IsOrParentOfType(opt.TargetType))
                        {
                            opt.Template = infoStore.GetSiteTemplateByName("SPSTOPIC#0", true, opt.Language.LanguageId);
                        }
                        else
                        {
                            IEnumerable<SPS2003SiteTemplate> templates = infoStore.WssSiteTemplates;
                            SPS2003SiteTemplate template = templates.FirstOrDefault();

                            if (opt.Language != null &&
                                (template == null || template.LanguageID != opt.Language.LanguageId))
                            {
                                foreach (SPS2003SiteTemplate temp in templates)
                                {
                                    if (!temp.IsHidden && temp.LanguageID == opt.Language.LanguageId)
                                    {
                                        template = temp;
                                        break;
                                    }
                                }
                            }

                            opt.Template = template;
                        }

                        if (_target is SPS2003VirtualServer)
                        {
                            if (item.Parent == null || !_itemsOptions.ContainsKey(item.Parent))
                            {
                                var url = item.Url.Substring(item.Url.LastIndexOf(item.InfoStore.UrlSeparator) + 1);
                                opt.NewUrl = _target.Url + urlSeparator + "sites" + urlSeparator + url;
                            }
                        }

                        if (opt.Template == null)
                        {
                            opt.TargetType = typeof (IDoNotDeployOption);
                        }
                    }
                    else if (opt.TargetType != typeof (SPS2003Folder))
                    {
                        // Results that are neither sites nor folders use the source display name
                        // as their title.
                        opt.Title = item.DisplayName;
                    }

                    opt.DefaultTitle = item.DisplayName;

                    opt.FlatDeploy = false;
                }

                // Excluded containers keep whatever DeployChildren and DeployDocuments the
                // constructor gave them.
                if (opt.TargetType != typeof (IDoNotDeployOption))
                {
                    opt.DeployChildren = true;
                    opt.DeployDocuments = true;
                }

                if (opt.TargetType == typeof (SPS2003Wss) && composite.HasACL)
                    opt.UseUniquePermissions = true;

                // Whatever the target type, the final value equals the source container's HasACL.
                opt.UseUniquePermissions = composite.HasACL;

                _itemsOptions[composite] = opt;
            }
        }

        /// <summary>
        /// Child type with no list template, so a plain SPS2003List target yields null.
        /// </summary>
        private Type GetChildTypeForTargetType(Type targetType)
        {
            return this.GetChildTypeForTargetType(targetType, null);
        }

        /// <summary>
        /// Maps a parent's target type to the type its child containers take. Areas give areas, WSS
        /// sites give sites and libraries give folders. A list gives folders only when its template
        /// supports them and null (flat) otherwise, and area listings give null. Folders give
        /// folders, excluded gives excluded, and a virtual server gives root sites. Any other type
        /// throws ArgumentException.
        /// </summary>
        private Type GetChildTypeForTargetType(Type targetType, object listTemplate)
        {
            if (targetType == typeof (SPS2003Area) || targetType == typeof(SPS2003HomeArea))
                return typeof (SPS2003Area);

            if (SPS2003Wss.IsOrParentOfType(targetType))
            {
                return typeof (SPS2003Wss);
            }

            if (targetType == typeof (SPS2003DocumentLibrary))
                return typeof (SPS2003Folder);

            if (targetType == typeof (SPS2003ImageLibrary))
                return typeof (SPS2003Folder);

            if (targetType == typeof (SPS2003List))
            {
                if (listTemplate is SPS2003ListTemplate && (listTemplate as SPS2003ListTemplate).CanSupportFolders)
                {
                    return typeof (SPS2003Folder);
                }
                if (listTemplate is SPS2003SiteTemplateList && (listTemplate as SPS2003SiteTemplateList).CanSupportFolders)
                {
                    return typeof (SPS2003Folder);
                }
                return null;
            }

            if (targetType == typeof (SPS2003AreaListing))
                return null;

            if (targetType == typeof (SPS2003Folder))
                return typeof (SPS2003Folder);

            if (targetType == typeof(IDoNotDeployOption))
                return typeof(IDoNotDeployOption);

            if (targetType == typeof(SPS2003VirtualServer))
                return typeof(SPS2003RootWss);

            throw new ArgumentException("targetType");
        }

        /// <summary>
        /// Writes the target and then one line per option as key and value. ConcurrentDictionary
        /// does not define an enumeration order, so the line order may vary.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(_target + "\n");

            foreach (var info in _itemsOptions)
            {
                sb.Append(info.Key + " : " + info.Value + "\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks the given items breadth-first and returns those that take part in deployment
        /// according to the options. Excluded containers and their subtrees are dropped, children
        /// are followed only as DeployChildren and DeployDocuments allow, and non-deployable items
        /// are dropped. With returnOnlyItemsWithUniqueACL, documents without their own ACL are not
        /// followed, and only the starting items or items with an ACL are returned.
        /// </summary>
        public InfoItemCollection GetItemsParticipatingAccordingToOptions(InfoItemCollection items, bool returnOnlyItemsWithUniqueACL)
        {
            var participatingItems = new InfoItemCollection();

            var q = new Queue<InfoItem>(items);

            while (q.Count > 0)
            {
                var item = q.Dequeue();

                if (item.IsFiltered || item.IsBroken || item.IsDeleted)
                    continue;

                // An excluded container is skipped before its children are queued, so nothing
                // below it can take part.
                if ((item is CompositeInfoItem) && (this[item as CompositeInfoItem] != null) && this[item as CompositeInfoItem].TargetType == typeof(IDoNotDeployOption))
                    continue;

                var composite = item as CompositeInfoItem;

                // Containers without options, and documents, follow all their children.
                bool deployChildren = true,
                     deployDocuments = true;

                if (composite != null && this[composite] != null)
                {
                    deployChildren = this[composite].DeployChildren;
                    deployDocuments = this[composite].DeployDocuments;
                }

                if ((composite != null) && ((deployChildren|| deployDocuments)))
                {
                    foreach (InfoItem subItem in composite.Children)
                    {
                        if (!subItem.IsFiltered && !subItem.IsBroken && !subItem.IsDeleted)
                        {
                            // In ACL mode, documents without an ACL are dropped. Containers
                            // without one are still walked, so descendants with an ACL are found.
                            if (returnOnlyItemsWithUniqueACL && !(subItem is CompositeInfoItem) && !subItem.HasACL)
                                continue;

                            if (!(subItem is CompositeInfoItem) && !deployDocuments)
                                continue;

                            if ((subItem is CompositeInfoItem) && !deployChildren)
                                continue;

                            if (IsItemNonDeployable(subItem)) continue;

                            q.Enqueue(subItem);
                        }
                    }
                }

                bool isParticipating;
                // Documents and containers without options take part. A container with options
                // takes part unless it or its parent is excluded.
                if (!(item is CompositeInfoItem) || (this[item as CompositeInfoItem] == null))
                {
                    isParticipating = true;
                }
                else
                {
                    var parentOptions = this[item.Parent];
                    isParticipating = this[item as CompositeInfoItem].TargetType != typeof (IDoNotDeployOption) &&
                                      (parentOptions == null || parentOptions.TargetType != typeof(IDoNotDeployOption));
                }

                if (isParticipating)
                {
                    // Example: start from folder F without an ACL, holding folder G with an ACL
                    // and document d without one. ACL mode returns F, as a starting item, and G,
                    // while the normal mode returns F, G and d.
                    if (items.Contains(item) || ((returnOnlyItemsWithUniqueACL && item.HasACL) || !returnOnlyItemsWithUniqueACL))
                        if (!participatingItems.Contains(item))
                            participatingItems.Add(item);
                }
            }

            return participatingItems;
        }

        /// <summary>
        /// A shortcut for the ACL-only mode.
        /// </summary>
        public InfoItemCollection GetItemsWithACLParticipatingAccordingToOptions(InfoItemCollection items)
        {
            return GetItemsParticipatingAccordingToOptions(items, true);
        }

        /// <summary>
        /// Lists the security groups the target will have. These are the target's mapping groups,
        /// except for a virtual server target on a 2007-plus store. On 2007-plus stores they also
        /// include the default groups of each new site that gets unique permissions or is a root
        /// site. Each added default group gets a dummy id and a name and display name made unique
        /// with a numeric suffix.
        /// </summary>
        public Talnelio.Common.Security.GroupCollection GetTargetGroups()
        {
            var result = new Talnelio.Common.Security.GroupCollection();

            var names = new HashSet<string>();
            var displayNames = new HashSet<string>();

            var groups =
                this._target.InfoStore.InfoStoreSecurity.GetMappingGroups((InfoItemCollection) (InfoItem) _target);
            if (!(_target is SPS2003VirtualServer) || !InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_target.InfoStore.InfoStoreType))
            {
                foreach (Group group in groups)
                {
                    result.Add(group);
                    names.Add(group.Name);
                    displayNames.Add(group.DisplayName);
                }
            }

            if (InfoStoreUtility.IsInfoStoreTypeSps2007Plus(_target.InfoStore.InfoStoreType))
            {
                List<CompositeDeploymentOptions> importantCompositeDeploymentOptions = new List<CompositeDeploymentOptions>();

                // Collects selected containers that become sites. When such a site keeps its
                // hierarchy and deploys children, descendants that also become sites are collected
                // breadth-first, and the descent stops at any descendant that is not a site.
                foreach (InfoItem infoItem in _items)
                {
                    if (infoItem is CompositeInfoItem && !infoItem.IsBroken && !infoItem.IsFiltered)
                    {
                        var option = Options[infoItem as CompositeInfoItem];

                        if (option != null)
                        {
                            bool recursive = !option.FlatDeploy &&
                                             option.DeployChildren;

                            if (SPS2003Wss.IsOrParentOfType(option.TargetType))
                            {
                                importantCompositeDeploymentOptions.Add(option);

                                if (recursive)
                                {
                                    var infoItemQueue = new Queue<CompositeInfoItem>();

                                    foreach (
                                        var childInfoItem in option.Item.Children.OfType<CompositeInfoItem>())
                                    {
                                        infoItemQueue.Enqueue(childInfoItem);
                                    }

                                    while (infoItemQueue.Count > 0)
                                    {
                                        var compositeItem = infoItemQueue.Dequeue();
                                        CompositeDeploymentOptions compositeDeploymentOption;
                                        if (Options.TryGetValue(compositeItem, out compositeDeploymentOption) &&
                                            compositeDeploymentOption != null &&
                                            SPS2003Wss.IsOrParentOfType(compositeDeploymentOption.TargetType))
                                        {
                                            importantCompositeDeploymentOptions.Add(compositeDeploymentOption);
                                            foreach (
                                                var childInfoItem in
                                                    compositeDeploymentOption.Item.Children.OfType<CompositeInfoItem>())
                                            {
                                                infoItemQueue.Enqueue(childInfoItem);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (CompositeDeploymentOptions option in importantCompositeDeploymentOptions)
                {
                    if (SPS2003Wss.IsOrParentOfType(option.TargetType))
                    {
                        // A site inheriting permissions contributes groups only when it is a root
                        // site.
                        if (!option.UseUniquePermissions)
                        {
                            if (option.TargetType != typeof (SPS2003RootWss))
                                continue;
                        }

                        // The option's title, URL, owner, language and template features determine
                        // the default groups the store reports. option.Language and
                        // option.Template are dereferenced, so both must be set.
                        var groupsReturned =
                            _target.InfoStore.InfoStoreSecurity.GetDefaultSecurityGroups(option.Title,
                                                                                         option.NewUrl,
                                                                                         new SPUser(option.Owner, null),
                                                                                         option.Language.LanguageId,
                                                                                         option.TargetType !=
                                                                                         typeof (SPS2003RootWss),
                                                                                         option.Template.
                                                                                             AssociatedSiteFeatures);

                        foreach (SPGroup newDefaultGroup in groupsReturned.OfType<SPGroup>())
                        {
                            int numsOfSameNames = 1;
                            var siteGroupName = newDefaultGroup.Name;
                            var siteGroupDisplayName = newDefaultGroup.DisplayName;

                            // Example: with Team Members already taken, a new default group of
                            // that name becomes Team Members 1, and the next site's group becomes
                            // Team Members 2. A collision on either the name or the display name
                            // puts the suffix on both.
                            while(names.Contains(siteGroupName) || (displayNames.Contains(siteGroupDisplayName)))
                            {
                                siteGroupName = newDefaultGroup.Name + " " + numsOfSameNames;
                                siteGroupDisplayName = newDefaultGroup.DisplayName + " " + numsOfSameNames;
                                numsOfSameNames++;
                            }

                            newDefaultGroup.Uid = SecurityGroupsMapping.NewDummyGroupID;
                            newDefaultGroup.Name = siteGroupName;
                            newDefaultGroup.DisplayName = siteGroupDisplayName;

                            names.Add(siteGroupName);
                            displayNames.Add(siteGroupDisplayName);
                            result.Add(newDefaultGroup);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Substitutes newMapping for oldMapping. The covered items move to the new mapping, the
        /// new mapping is appended to the list, and each option affected by the old mapping that is
        /// neither filtered nor broken switches to the new one and takes its target set as
        /// ChildrenPropertySet. If oldMapping was never recorded, newMapping is stored with a null
        /// item collection.
        /// </summary>
        public void ReplaceMapping(PropertyMapping oldMapping, PropertyMapping newMapping)
        {
            var items = MappingToSourceItems[oldMapping] as InfoItemCollection;

            MappingToSourceItems.Remove(oldMapping);
            MappingToSourceItems[newMapping] = items;

            _mappings.Remove(oldMapping);
            _mappings.Add(newMapping);

            foreach (var item in _itemsOptions.Keys)
            {
                if (item.IsFiltered || item.IsBroken)
                    continue;

                CompositeDeploymentOptions itemOptions = this[item];
                if (itemOptions.AffectingPropertyMapping.Contains(oldMapping))
                {
                    itemOptions.ChildrenPropertySet = newMapping.TargetSet;
                    itemOptions.AffectingPropertyMapping.Remove(oldMapping);
                    itemOptions.AffectingPropertyMapping.Add(newMapping);
                }
            }
        }

        public InfoItemCollection Items
        {
            get { return this._items; }
        }

        public ConcurrentDictionary<CompositeInfoItem, CompositeDeploymentOptions> Options
        {
            get { return this._itemsOptions; }
        }

        public CompositeInfoItem Target
        {
            get { return this._target; }
        }

        /// <summary>
        /// Setting true when the value is already true does nothing. Any other assignment stores
        /// the value and copies it to each option's DeployDocuments. Example: setting false over
        /// false still rewrites each option to false.
        /// </summary>
        public bool DeployFiles
        {
            get { return _deployFiles; }
            set
            {
                if (_deployFiles == value && _deployFiles) return;

                _deployFiles = value;

                foreach (var options in _itemsOptions.Values)
                {
                    options.DeployDocuments = _deployFiles;
                }
            }
        }

        public bool DeployStructure
        {
            get { return _deployStructure; }
            set { _deployStructure = value; }
        }

        /// <summary>
        /// The setter does not check AllowDeploySecurity. CreateOptions applies that gate only at
        /// its end.
        /// </summary>
        public bool DeploySecurity
        {
            get { return _deploySecurity; }
            set { _deploySecurity = value; }
        }

        public bool AllowDeploySecurity
        {
            get { return _allowDeploySecurity; }
            set { _allowDeploySecurity = value; }
        }

        public bool ChangeListsToSupportMajorVersions
        {
            get { return _changeListsToSupportMajorVersions; }
            set { _changeListsToSupportMajorVersions = value; }
        }

        public bool ChangeListsToSupportMinorVersions
        {
            get { return _changeListsToSupportMinorVersions; }
            set { _changeListsToSupportMinorVersions = value; }
        }

        public bool SupportAttachments
        {
            get { return _supportAttachments; }
            set { _supportAttachments = value; }
        }

        public bool RequireContentApproval
        {
            get { return _requireContentApproval; }
            set { _requireContentApproval = value; }
        }

        public bool AllowMultiResponse
        {
            get { return _allowMultiResponse; }
            set { _allowMultiResponse = value; }
        }

        /// <summary>
        /// Filled by UpdateChildrenPropertySets.
        /// </summary>
        public InfoItemPropertySetCollection CreatedPropertySets
        {
            get { return _createdPropertySets; }
        }

        /// <summary>
        /// Exposes the live list built by CreateMappings.
        /// </summary>
        public IEnumerable<PropertyMapping> Mappings
        {
            get { return _mappings; }
        }

        /// <summary>
        /// One file per pair. A second call for the same pair replaces the first.
        /// </summary>
        internal void SetValueMappingFiles(PropertyPair pair, string valueMappingFile)
        {
            _valueMappingFiles[pair] = valueMappingFile;
        }

        /// <summary>
        /// Collects the value mapping files for a pair: first those recorded by any option during
        /// CreateMappings, in dictionary order and possibly repeated, then the file registered
        /// through SetValueMappingFiles unless it is already listed. GetExternalValueMapping
        /// applies them in this order and later pairs overwrite earlier ones, so the registered
        /// file wins on conflicting source values.
        /// </summary>
        private IEnumerable<string> GetValueMappingFiles(PropertyPair pair)
        {
            var result = new List<string>();

            foreach (var opt in _itemsOptions.Values)
            {
                string tempValueMappingFile;
                if (opt.ValueMappingFiles != null && opt.ValueMappingFiles.TryGetValue(pair, out tempValueMappingFile))
                {
                    result.Add(tempValueMappingFile);
                }
            }

            string valueMappingFile;
            if (_valueMappingFiles != null && _valueMappingFiles.TryGetValue(pair, out valueMappingFile) &&
                !result.Contains(valueMappingFile))
            {
                result.Add(valueMappingFile);
            }

            return result;
        }

        #region Options
        public Dictionary<InfoItem, string> AllBadItems
        {
            get { return this._allBadItems; }
        }

        public IEnumerable<InfoItemProperty> FolderHierarchyProperty { get; set; }
        /// <summary>
        /// Overwritten from the rule set's NumVersions in CreateOptionsRuleBased.
        /// </summary>
        public int NumVersionsToDeploy
        {
            get
            {
                return _numVersionsToDeploy;
            }
            set
            {
                _numVersionsToDeploy = value;
            }
        }

        public string NumOfMajorMinorVersionToDeploy
        {
            get
            {
                return _numOfMajorMinorVersionToDeploy;
            }
            set
            {
                _numOfMajorMinorVersionToDeploy = value;
            }
        }

        public string IncrementalDeploymentDateTime1
        {
            get
            {
                return _incrementalDeploymentDateTime1;
            }

            set
            {
                _incrementalDeploymentDateTime1 = value;
            }
        }

        public string IncrementalDeploymentDateTime2
        {
            get
            {
                return _incrementalDeploymentDateTime2;
            }
            set
            {
                _incrementalDeploymentDateTime2 = value;
            }
        }

        public Talnelio.DE2.BusinessLogic.DeploymentFilter.DeploymentFilterCondition IncrementalDeploymentCondition
        {
            get
            {
                return _incrementalDeploymentCondition;
            }

            set
            {
                _incrementalDeploymentCondition = value;
            }
        }

        public ItemVersionsDeployment ItemVersionsOption
        {
            get
            {
                return _itemVersionsOption;
            }
            set
            {
                _itemVersionsOption = value;
            }
        }

        public bool DeployOnlyApprovedVersions { get; set; }

        public bool DeployMinorAsMajorVersions { get; set; }


        public string EntitiesMappingXml { get; set; }
        public string GroupsMappingXml { get; set; }
        public string RolesMappingXml { get; set; }

        public bool DeployWebParts { get; set; }

        #endregion

        /// <summary>
        /// The same dictionary as Options.
        /// </summary>
        public ConcurrentDictionary<CompositeInfoItem, CompositeDeploymentOptions> ItemsOptions
        {
            get
            {
                return _itemsOptions;
            }
        }

        /// <summary>
        /// Builds a value mapping entry for each key reported by
        /// PropertyValueMapping.CreateSourceTargetValues over the current mappings. Keys are source
        /// properties, the User property type or the "Users and groups property" string, and any
        /// other key throws. For each key it narrows content types, reads external files and
        /// suggests a mapping. It moves the reserved default and empty keys into the
        /// PropertyValueMapping and removes already mapped source values. The entry is kept unless
        /// its target values are empty on a read-only or user column.
        /// </summary>
        public IEnumerable<ValueMappingDetails> GetValueMappingDetails(SecurityEntityMapping entitiesMapping, SecurityGroupsMapping groupsMapping)
        {
            List<ValueMappingDetails> valueMappingsDetails = new List<ValueMappingDetails>();
            InfoItemProperty sourceProperty, targetProperty;
            Dictionary<object, List<string>> sourceValues, targetValues;
            Dictionary<InfoItemProperty, Dictionary<string, string>> contentTypeColumnDrivenMappings;
            Dictionary<InfoItemProperty, PropertyPair> propertyToPair;
            // Names that new groups will take when the group mapping asks for them to be created.
            // The target's planned groups are added below, so both count as existing groups.
            var currentGroups = GetAllAddedGroupsFromGroupMapping(groupsMapping);

            #region currentGroups

            // A deferred query of group names from GetAllEntities on the target. It runs when
            // Except consumes it in the User branch.
            var holdAllSourceSiteGroups =
                 this._target.InfoStore.InfoStoreSecurity.GetAllEntities(_target, false).OfType<Group>().Select(x => x.Name);
            // GetTargetGroups includes the renamed default groups of new sites, so their final
            // names are included.
            currentGroups.AddRange(
                (from g in (IEnumerable<Group>) GetTargetGroups() select g.Name));

            #endregion

            PropertyValueMapping.CreateSourceTargetValues(Mappings, MappingToSourceItems,
                                                          out sourceValues,
                                                          out targetValues,
                                                          out sourceProperty,
                                                          out targetProperty,
                                                          out propertyToPair,
                                                          out contentTypeColumnDrivenMappings,
                                                          _target, currentGroups);

            foreach (KeyValuePair<object, List<string>> valueMappingPair in sourceValues)
            {
                InfoItemProperty propertyToValueMap;
                List<string> tempSourceValues;
                List<string> tempTargetValues;

                PropertyPair propertyPair = null;
                List<string> itemCTNames = new List<string>();

                if (valueMappingPair.Key is InfoItemProperty)
                {
                    InfoItemProperty sourceProp = (InfoItemProperty) valueMappingPair.Key;

                    propertyToValueMap = sourceProp;
                    // The two value lists are read crosswise from the dictionaries
                    // CreateSourceTargetValues returned, and both must contain this key.
                    tempSourceValues = targetValues[sourceProp];
                    tempTargetValues = valueMappingPair.Value;

                    #region COntent Type

                    // ContentType values get special handling: names of target content types are
                    // added as targets, and the source values are narrowed to names in use.
                    if (sourceProp.Name.CompareTo("ContentType") == 0)
                    {
                        bool shouldContentTypesBeMapped = true;
                        // Only the first mapping whose target set holds this property is handled,
                        // because the loop breaks afterwards. A mapping whose owning list cannot
                        // be found is passed over with continue.
                        foreach (PropertyMapping map in Mappings)
                            if (ReferenceEquals(map.TargetSet, sourceProp.InfoItemPropertySet))
                            {
                                InfoItem parent;
                                // For a WSS target, each source content type that the site also
                                // has, compared case-insensitively, is added as a target value and
                                // remembered as in use.
                                if (_target is SPS2003Wss)
                                {
                                    List<SPS2007ContentType> list = (_target as SPS2003Wss).ContentTypes;
                                    if (!ReferenceEquals(list, null))
                                    {
                                        List<string> targetCTNames =
                                            new List<string>(from x in list select x.Name);

                                        foreach (string sourceCT in tempSourceValues)
                                        {
                                            if (targetCTNames.Any(x => String.Compare(sourceCT, x, true) == 0))
                                            {
                                                if (!tempTargetValues.Contains(sourceCT))
                                                    tempTargetValues.Add(sourceCT);
                                                itemCTNames.Add(sourceCT);
                                            }
                                        }
                                    }
                                }

                                // Finds the container that owns the target set: the target itself,
                                // a folder's parent list, or the first container the store reports
                                // as using the set.
                                if (_target is SPS2003BaseList)
                                {
                                    parent = _target;
                                }
                                else if (_target is SPS2003Folder)
                                {
                                    parent = ((SPS2003Folder) _target).GetParentList();
                                }
                                else
                                {
                                    var parents = map.TargetSet.InfoStore.GetCompositesUsingChildrenPropertySet(map.TargetSet);

                                    if (parents == null)
                                        continue;

                                    parent = parents.FirstOrDefault();

                                    if (parent == null)
                                        continue;
                                }

                                // Climbs to the nearest list. Reaching a container without a
                                // parent ends the climb without collecting names.
                                while (true)
                                {
                                    if (parent is SPS2003BaseList)
                                    {
                                        if (!SPS2003Converter.GetListManager((SPS2003BaseList) parent).SupportContentType)
                                        {
                                            shouldContentTypesBeMapped = false;
                                        }
                                        if (sourceProp.Name.CompareTo("ContentType") == 0)
                                            shouldContentTypesBeMapped = true;

                                        // Collects the content type names of the selected items
                                        // and of the direct children of selected folders. Deeper
                                        // documents are not read.
                                        foreach (InfoItem item in _items)
                                        {
                                            if (!ReferenceEquals(item.Properties["ContentType"], null))
                                            {
                                                string itemCTNAme = item.Properties["ContentType"].ToString();
                                                if (!itemCTNames.Contains(itemCTNAme))
                                                    itemCTNames.Add(itemCTNAme);
                                            }

                                            // If its a folder, content types are spread around the items inside
                                            // Collect all those CT names.
                                            if (item is SPS2003Folder)
                                            {
                                                foreach (InfoItem childItem in ((SPS2003Folder) item).Children)
                                                {
                                                    if (!ReferenceEquals(childItem.Properties["ContentType"], null))
                                                    {
                                                        string itemCTNAme = childItem.Properties["ContentType"].ToString();
                                                        if (!itemCTNames.Contains(itemCTNAme))
                                                            itemCTNames.Add(itemCTNAme);
                                                    }
                                                }
                                            }
                                        }

                                        break;
                                    }
                                    else if (ReferenceEquals(parent.Parent, null))
                                        break;
                                    parent = parent.Parent;
                                }

                                break;
                            }

                        if (!shouldContentTypesBeMapped)
                            continue;
                    }

                    #endregion

                    // Delete all properties that not belong to the target 
                    // This  work is here and not in PropertyValueMapping.CreateSourceTargetValues for less SP object calls
                    if (!ReferenceEquals(itemCTNames, null)
                        && !ReferenceEquals(tempSourceValues, null)
                        && itemCTNames.Count > 0
                        && !(_target is SPS2003Wss))
                    {
                        // For targets other than WSS sites, the source values are cut to the names
                        // in use. Example: source values Document, Memo and Report, with only Memo
                        // in use, leave just Memo.
                        tempSourceValues.RemoveAll(n => !itemCTNames.Contains(n));
                    }


                    // Leaves propertyPair null when the property has no pair.
                    propertyToPair.TryGetValue(sourceProp, out propertyPair);
                }

                // Users and groups property Mapping 
                else if (valueMappingPair.Key is PropertyType &&
                         (PropertyType) valueMappingPair.Key == PropertyType.User)
                {
                    // The user key uses the sourceProperty output and drops the names of the
                    // groups found at the target from the target values.
                    propertyToValueMap = sourceProperty;
                    tempSourceValues = targetValues[PropertyType.User];
                    tempTargetValues =
                        valueMappingPair.Value.Except(holdAllSourceSiteGroups).ToList();
                }
                else if (valueMappingPair.Key is string &&
                         String.Compare(valueMappingPair.Key.ToString(), "Users and groups property", true) == 0)
                {
                    propertyToValueMap = targetProperty;
                    tempSourceValues = targetValues["Users and groups property"];
                    tempTargetValues = valueMappingPair.Value;

                    // Group names already among the targets, used to avoid adding duplicates.
                    var groups = new HashSet<string>(tempTargetValues);

                    // Groups mapped group-to-group in the entity mapping are added as target
                    // values.
                    if (!ReferenceEquals(entitiesMapping, null))
                    {
                        foreach (SecurityEntityPair pair in entitiesMapping)
                        {
                            if (pair.SourceEntity is Group && pair.TargetEntity is Group)
                            {
                                if (!groups.Contains(pair.TargetEntity.Name))
                                {
                                    tempTargetValues.Add(pair.TargetEntity.Name);
                                    groups.Add(pair.TargetEntity.Name);
                                }
                            }
                        }
                    }
                }
                else
                {
                    throw new Talnelio.DE2.Common.DEUnexpectedException();
                }

                // The target store supplies the value mapping object for the property. Its
                // DefaultValue and EmptyValue may be set below.
                PropertyValueMapping valueMapping = _target.InfoStore.GetPropertyValueMapping(propertyToValueMap);


                // NOTE: EXTERNAL CHANGES WILL OVERWRITE EXISTING MAPPING
                Dictionary<string, string> externalValueMappings =
                    new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

                // Without a pair, only user properties read files, through the shared user pair.
                if (propertyPair == null)
                {
                    if (propertyToValueMap.PropertyType == PropertyType.User ||
                        propertyToValueMap.PropertyType == PropertyType.User)
                    {
                        foreach (
                            string filename in
                                GetValueMappingFiles(PropertyPair.UserPropertyPair))
                        {
                            GetExternalValueMapping(filename, externalValueMappings);
                        }
                    }
                }
                else
                {
                    foreach (string filename in GetValueMappingFiles(propertyPair))
                    {
                        GetExternalValueMapping(filename, externalValueMappings);
                    }
                }

                // When EmptyValue is already set, the reserved key that EmptyValue is read from
                // below is taken out of the source values.
                if (!ReferenceEquals(valueMapping.EmptyValue, null))
                {
                    tempSourceValues.Remove("{D3A98B62-323C-4130-AA18-2CA791C9E57C}");
                }


                // one has priority over the other, no override
                Dictionary<string, string> preferedTargetValues = new Dictionary<string, string>();

                // Preferred targets from content-type column mappings, when
                // CreateSourceTargetValues produced any for this property.
                if (contentTypeColumnDrivenMappings.ContainsKey(propertyToValueMap))
                    preferedTargetValues = contentTypeColumnDrivenMappings[propertyToValueMap];


                // The suggestion receives the external file pairs and the preferred targets, along
                // with the remaining source and target values and the entity mapping.
                IDictionary<string, string> defaultMapping = PropertyValueMapping.SuggestValueMapping(
                                                                            propertyToValueMap,
                                                                            tempSourceValues, tempTargetValues,
                                                                            entitiesMapping,
                                                                            externalValueMappings,
                                                                            preferedTargetValues);

                string defaultValueKey;

                // Priority to default value from mapping from file
                if (externalValueMappings.TryGetValue("{D3A98B62-323C-4130-AA18-2CA791C9E57D}", out defaultValueKey))
                {
                    // The reserved key is removed from the suggestion so it is not treated as an
                    // ordinary source value.
                    valueMapping.DefaultValue = defaultValueKey;
                    defaultMapping.Remove("{D3A98B62-323C-4130-AA18-2CA791C9E57D}");
                }
                // Second is default value given by SuggestValueMapping
                else if (defaultMapping.TryGetValue("{D3A98B62-323C-4130-AA18-2CA791C9E57D}", out defaultValueKey))
                {
                    valueMapping.DefaultValue = defaultValueKey;
                    defaultMapping.Remove("{D3A98B62-323C-4130-AA18-2CA791C9E57D}");
                }


                string emptyValueKey;
                // Generic Priority External Mapping file
                if (externalValueMappings.TryGetValue("{D3A98B62-323C-4130-AA18-2CA791C9E57C}", out emptyValueKey))
                {
                    valueMapping.EmptyValue = emptyValueKey;
                    defaultMapping.Remove("{D3A98B62-323C-4130-AA18-2CA791C9E57C}");
                }
                // Second is external suggested value
                else if (defaultMapping.TryGetValue("{D3A98B62-323C-4130-AA18-2CA791C9E57C}", out emptyValueKey))
                {
                    // Only in this branch is the reserved key also removed from the source values.
                    valueMapping.EmptyValue = emptyValueKey;
                    defaultMapping.Remove("{D3A98B62-323C-4130-AA18-2CA791C9E57C}");

                    if (tempSourceValues.Contains("{D3A98B62-323C-4130-AA18-2CA791C9E57C}"))
                        tempSourceValues.Remove("{D3A98B62-323C-4130-AA18-2CA791C9E57C}");
                }

                // Values with a suggested target are removed, leaving only unmapped source values.
                // Example: source values A, B and C with A suggested leave B and C.
                foreach (string mappedValue in defaultMapping.Keys)
                {
                    tempSourceValues.Remove(mappedValue);
                }

                // Empty target lists on other properties are still added to the result.
                if (tempTargetValues.Count == 0)
                {
                    // Skip empty value mappings on read only or user columns
                    if (!propertyToValueMap.CanBeModified
                        || propertyToValueMap.InfoItemPropertySet.ReadOnly
                        || propertyToValueMap.PropertyType == PropertyType.User
                        || propertyToValueMap.PropertyType == PropertyType.User)
                        continue;
                }


                valueMappingsDetails.Add(new ValueMappingDetails
                {
                    ValueMapping = valueMapping,
                    SourceValues = tempSourceValues,
                    TargetValues = tempTargetValues,
                    TargetProperty = propertyToValueMap,
                    InitialMapping = defaultMapping,
                    Target = _target
                });
            }

            return valueMappingsDetails;
        }

        /// <summary>
        /// Predicts the names that groups marked for creation in the group mapping will get. Each
        /// pair whose TargetGroup is the CreateNewGroup object yields the store's valid form of the
        /// source name, with a counter appended until it differs from existing target groups and
        /// earlier picks. SPS2007Online stores use the raw source name instead. Example: with Sales
        /// existing, two sources named Sales, and GetValidGroupName returning Sales unchanged, the
        /// results are Sales 1 and Sales 2.
        /// </summary>
        private List<string> GetAllAddedGroupsFromGroupMapping(IEnumerable<SecurityGroupsPair> groupsMapping)
        {
            var trackingGroups = new List<string>();

            // A null mapping gives an empty list.
            if (groupsMapping == null)
                return trackingGroups;

            var observedGroups = new HashSet<SecurityEntity>();

            var infoStoreSecurity = (_target).InfoStore.InfoStoreSecurity;

            var allSecurityEntities = infoStoreSecurity.GetAllEntities(_target, false);

            // Seeded with each existing group at the target, so the new names avoid them.
            var uniqueNames = new HashSet<string>();
            var uniqueDispalyNames = new HashSet<string>();
            foreach (Group @group in allSecurityEntities.OfType<Group>())
            {
                uniqueNames.Add(@group.Name);
                uniqueDispalyNames.Add(@group.DisplayName);
            }

            foreach (SecurityGroupsPair groupMapping in groupsMapping)
            {
                Group sourceGroup = groupMapping.SourceGroup;
                // ReferenceEquals means only the CreateNewGroup object itself counts.
                if (!ReferenceEquals(groupMapping.TargetGroup, SecurityGroupsMapping.CreateNewGroup) ||
                    observedGroups.Contains(sourceGroup))
                    continue;

                var initialName = infoStoreSecurity.GetValidGroupName(sourceGroup.Name);
                var name = initialName;
                if (infoStoreSecurity.InfoStore.InfoStoreType == InfoStoreType.SPS2007Online)
                    name = sourceGroup.Name;
                else
                {
                    int counter = 1;
                    while (uniqueNames.Contains(name))
                        name = initialName + " " + counter++;
                }

                // Display names are made unique and reserved as well, but only names are returned.
                var initialDisplayName = sourceGroup.DisplayName;
                var displayName = initialDisplayName;
                int otherNum = 1;
                while (uniqueDispalyNames.Contains(displayName))
                    displayName = initialDisplayName + " " + otherNum++;

                uniqueNames.Add(name);
                uniqueDispalyNames.Add(displayName);

                trackingGroups.Add(name);

            }

            return trackingGroups;
        }

        /// <summary>
        /// Merges Source and Target pairs from a value mapping file into the dictionary. A missing
        /// file is ignored, and IO or XML errors are logged at debug level and leave the dictionary
        /// unchanged. Pair elements at any depth under any ValueMapping element are read, with both
        /// attributes trimmed. A later pair for the same source, including one from a later file,
        /// overwrites the earlier target.
        /// </summary>
        private void GetExternalValueMapping(string filename, IDictionary<string, string> externalValueMappings)
        {
            if (!File.Exists(filename))
                return;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(filename);
            }
            catch (IOException exception)
            {
                Log.WriteLine(LogLevel.Debug, this, "Failed importing Value Mapping from file {0}", filename, exception);
                return;
            }
            catch (XmlException exception)
            {
                Log.WriteLine(LogLevel.Debug, this, "Failed importing Value Mapping from file {0}", filename, exception);
                return;
            }

            XmlNodeList mappingPairs = doc.SelectNodes("//ValueMapping//Pair");
            if (mappingPairs == null)
                return;

            foreach (XmlNode mappingPairNode in mappingPairs)
            {
                try
                {
                    XmlElement pairElement = mappingPairNode as XmlElement;
                    if (pairElement == null)
                        continue;

                    string sourceValue = pairElement.GetAttribute("Source").Trim();
                    string targetValue = pairElement.GetAttribute("Target").Trim();

                    // Example: pairs Draft→Pending and then draft→Final leave one key mapped to
                    // Final, because GetValueMappingDetails supplies a case-insensitive
                    // dictionary.
                    externalValueMappings[sourceValue] = targetValue;
                }
                catch
                {
                }
            }
        }
    }
}
