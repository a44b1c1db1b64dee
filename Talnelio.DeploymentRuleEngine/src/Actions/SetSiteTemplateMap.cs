/*
 * Maps the template of each source SharePoint site to a site template available on the deployment
 * target. Setting Entries groups the editor's flat source-to-target pairs into _mapping, which
 * ConcreteExecute then reads through GetBestMatch. ConcreteExecute builds the list of visible
 * target templates and settles on a language before asking GetBestMatch for a template.
 * GetBestMatch tries the mapping first and then falls back to choosing by language, name, id and
 * auto-created lists. BeginEdit, EndEdit and CancelEdit keep a copy of the entry list so the
 * editor can roll changes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Talnelio.Common.RuleEngine;
using Talnelio.Common.RuleEngine.Gui;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003;
using Talnelio.DE2.SPS2003.DeploymentRuleEngine;
using Talnelio.DeploymentRuleEngine.Gui.RulesEditors;

namespace Talnelio.DeploymentRuleEngine.Actions
{
    [RuleEditor(GuiEditorType = typeof(SetSiteTemplateMapEditor))]
    [DataContract(Name = "SiteTemplateMap", Namespace = "DRE")]
    [RulePartUsage(MaxInstances = 1)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SP2003)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SP2007)]
    [RulePartInfoStoreTypeUsage(InfoStoreType = InfoStoreType.SP2010)]
    public class SetSiteTemplateMap : DeploymentAction
    {

        #region fields
        /// <summary>
        /// Lookup built from _entries, keyed by SourceId and holding every TargetId given for that
        /// key, in entry order.
        /// </summary>
        Dictionary<string, List<string>> _mapping;
        List<SiteTemplateMapEntry> _entries;
        #endregion

        #region Construction
        public SetSiteTemplateMap(List<SiteTemplateMapEntry> entries)
        {
            Entries = entries;
        }
        #endregion

        #region Public properties

        [DataMember]
        public List<SiteTemplateMapEntry> Entries
        {
            get { return _entries; }
            set
            {
                // Assigning the same list instance again does nothing, so _mapping is rebuilt only
                // when a different list is given.
                if (_entries == value)
                    return;
                _entries = value;
                if (_entries != null)
                {
                    // Entries that share a SourceId are merged. For example, (1,"A"), (1,"B") and
                    // (2,"C") become {"1": ["A","B"], "2": ["C"]}.
                    _mapping = new Dictionary<string, List<string>>();
                    foreach (SiteTemplateMapEntry entry in _entries)
                    {
                        var p = _mapping.FirstOrDefault((s) => s.Key == entry.SourceId);
                        // A default KeyValuePair has a null Key, so a null Key here means the
                        // SourceId has not been added yet.
                        if (p.Key == null)
                            _mapping.Add(entry.SourceId, new List<string>() { entry.TargetId });
                        else
                            p.Value.Add(entry.TargetId);
                    }
                }
            }
        }

        #endregion

        #region Executing
        protected override void ConcreteExecute(DeployItemsOptions options, InfoItem item)
        {
            // Without entries there is nothing to map, so running the action is treated as an
            // error rather than a silent no-op.
            if (_mapping == null || _entries == null)
                throw new InvalidOperationException("There are no entries in mapping.");

            var site = item as SPS2003Site;
            CompositeDeploymentOptions itemOptions = options[item as CompositeInfoItem];
            // Options for the item are created and stored on first use, so later actions on the
            // same item share one CompositeDeploymentOptions.
            if (itemOptions == null)
            {
                itemOptions = new CompositeDeploymentOptions(options, item as CompositeInfoItem);
                options[item as CompositeInfoItem] = itemOptions;
            }

            // An item that is not a site is marked not to be deployed. The options were created
            // just above so that this marker has somewhere to live.
            if (site == null)
            {
                itemOptions.TargetType = typeof(IDoNotDeployOption);
                return;
            }
           
            List<SPS2003SiteTemplate> allTemplates = new List<SPS2003SiteTemplate>();
            // Below a virtual server, the candidates are the store's WSS or portal templates,
            // chosen by the target's type, plus the custom templates of the root WSS site reached
            // by walking up the Parent chain. Directly under a virtual server, only the WSS
            // templates are used.
            if(!(options.Target is SPS2003VirtualServer))
            {

                var targ = options.Target;
                if (SPS2003Wss.IsOrParentOfType(targ.GetType()))
                {
                    allTemplates.AddRange(((SPS2003InfoStore)options.Target.InfoStore).WssSiteTemplates);
                }
                else
                {
                    allTemplates.AddRange(((SPS2003InfoStore)options.Target.InfoStore).PortalSiteTemplates);
                }
                while (!(targ is SPS2003Site))
                {
                    targ = targ.Parent;
                }
			    var rootSite = ((SPS2003Site)targ).GetRootSite() as SPS2003RootWss;
                if (rootSite != null)
                {
				    allTemplates.AddRange(rootSite.CustomSiteTemplates);
                }
            }
            else
            {
                allTemplates.AddRange(((SPS2003InfoStore)options.Target.InfoStore).WssSiteTemplates);
            }
            // Hidden templates are dropped here, so GetBestMatch, including its one-template
            // shortcut, only sees visible ones.
            allTemplates = allTemplates.FindAll(t => !t.IsHidden);


            // When no language is set yet, the project's default LCID is looked up among the
            // target store's languages, with the first language as the fallback. If the store has
            // no languages, the method returns and no template is set.
            if (itemOptions.Language == null)
            {
                var languages = ((SPS2003InfoStore)options.Target.InfoStore).LanguageCollection;
                if(!languages.Any())
                    return;
                itemOptions.Language = languages.First();
                int definedLcid = options.Target.InfoStore.InfoProject.DefaultLanguageLCID;
                foreach (var lang in languages)
                {
                    if(lang.LanguageId == definedLcid)
                    {
                        itemOptions.Language = lang;
                        break;
                    }
                }
            }
            if (itemOptions.Language == null)
                return;

			// A source site whose template is named STS#0 is forced to id 0, so the mapping lookup
			// below uses the key "0".
			if(site.TemplateName=="STS#0")
			{
				site.TemplateId=0;
			}
            itemOptions.Template = GetBestMatch(site.TemplateId, (uint) itemOptions.Language.LanguageId, allTemplates);

        }
        /// <summary>
        /// Chooses a target template. With zero candidates the result is null, and with one
        /// candidate that template is returned without checking mapping or language. Otherwise the
        /// mapping is tried under three keys in order: the id itself (for example "1"), "%OTHER1%",
        /// and "%OTHER%". If none of these matches, fallback rules pick a template.
        /// </summary>
        public SPS2003SiteTemplate GetBestMatch(int sourceTemplateId, uint languageId, IList<SPS2003SiteTemplate> targetTemplates)
        {
            if (targetTemplates.Count == 0)
                return null;
            if (targetTemplates.Count == 1)
                return targetTemplates[0];
            SPS2003SiteTemplate result = CheckMatchingTemplateInTargetTemplates(sourceTemplateId.ToString(), languageId, targetTemplates);
            if (result != null)
                return result;
            string oldName = string.Format("%OTHER{0}%", sourceTemplateId.ToString());
            result = CheckMatchingTemplateInTargetTemplates(oldName, languageId, targetTemplates);
            if (result != null)
                return result;
            result = CheckMatchingTemplateInTargetTemplates("%OTHER%", languageId, targetTemplates);
            if (result != null)
                return result;
            // No mapping matched, find what matches best by language.
            List<SPS2003SiteTemplate> templatesForLanguage = new List<SPS2003SiteTemplate>(targetTemplates);
            // Templates in the requested language are preferred. If none exist, every candidate
            // stays in play.
            List<SPS2003SiteTemplate> langTemplates = templatesForLanguage.FindAll(siteTemplate => siteTemplate.LanguageID == languageId);
            if (langTemplates.Count == 0)
                langTemplates = templatesForLanguage;

            // Find the template STS#0
            SPS2003SiteTemplate teamSiteTemplate = langTemplates.Find(t => t.Name == "STS#0");
            if (teamSiteTemplate != null)
                return teamSiteTemplate;

            // No "STS#0" template was found, find some similar template.
            List<SPS2003SiteTemplate> simTemplates = langTemplates.FindAll(siteTemplate => { return siteTemplate.TemplateId == sourceTemplateId; });
            if (simTemplates.Count == 0)
                simTemplates = langTemplates;

            // Sorts in descending order of auto-created list count, so the template that creates
            // the most lists comes first. List.Sort is unstable, so ties do not keep their input
            // order.
            simTemplates.Sort((st1, st2) =>
            {
                int auto1 = st1.Lists.Count(list => list.AutoCreated);
                int auto2 = st2.Lists.Count(list => list.AutoCreated);
                return -1 * Comparer<int>.Default.Compare(auto1, auto2);
            });

            if (simTemplates.Count > 0)
                return simTemplates[0];
            return null;
        }
        /// <summary>
        /// Finds the mapping entry for the key, then scans targetTemplates in their own order. The
        /// first visible template in the requested language whose Name equals any mapped target
        /// name wins, so the target list's order decides, not the mapping's order.
        /// </summary>
        SPS2003SiteTemplate CheckMatchingTemplateInTargetTemplates(string sourceTemplateId, uint languageId, IList<SPS2003SiteTemplate> targetTemplates)
        {
            List<string> targetTemplateNames;
            if (_mapping.TryGetValue(sourceTemplateId.ToString(), out targetTemplateNames))
            {
                foreach (SPS2003SiteTemplate template in targetTemplates)
                {
                    if (template.IsHidden)
                        continue;
                    foreach (string targetTemplateName in targetTemplateNames)
                    {
                        if (template.LanguageID == languageId && template.Name == targetTemplateName)
                            return template;
                    }
                }
            }
            return null;
        }
        #endregion

        #region IRulePart Members

        public override bool IsComplete
        {
            // Complete only when both the entry list and the grouped mapping hold at least one
            // item.
            get { return ((_entries != null) && (_entries.Count > 0) && (_mapping != null) && (_mapping.Count > 0)); }
        }

        #endregion

        #region Static methods

        public static SetSiteTemplateMap Default//for GUI creating
        {
            // Starts with null entries, so the instance reports incomplete until the editor
            // supplies entries.
            get { return new SetSiteTemplateMap(null); }
        }

        #endregion

        #region Rule Part properties

        public override double Priority
        {
            get { return 200d; }
        }
        #endregion

        #region IEditableObjectEx Members

        /// <summary>
        /// Is the object in a BeginEdit call which has not been matched.
        /// </summary>
        bool _inEdit;
        /// <summary>
        /// Values for the transacted edit buffer.
        /// </summary>
        Data _data;

        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public override void BeginEdit()
        {
            if (!_inEdit)
            {
                _data = default(Data);
                if (_entries != null)
                    _data.entries = new List<SiteTemplateMapEntry>(_entries);
                else
                    _data.entries = new List<SiteTemplateMapEntry>(0);
                _inEdit = true;
            }
        }
        /// <summary>
        /// Pushes changes since BeginEdit or IBindingList.AddNew into the underlying object.
        /// </summary>
        public override void EndEdit()
        {
            if (_inEdit)
            {
                _data = default(Data);
                _inEdit = false;
                // Changes made during the edit are already in the fields, so committing only drops
                // the snapshot and signals the change.
                RaiseActionModified();
            }
        }
        /// <summary>
        /// Discards changes since the last BeginEdit or IBindingList.AddNew call.
        /// </summary>
        public override void CancelEdit()
        {
            if (_inEdit)
            {
                // Entries is reset through its setter, which rebuilds _mapping from the restored
                // list.
                Entries = _data.entries;
                _data = default(Data);
                _inEdit = false;
                RaiseActionModified();
            }
        }

        /// <summary>
        /// Snapshot taken by BeginEdit. Entries are structs, so the copied list holds its own
        /// values.
        /// </summary>
        struct Data
        {
            internal List<SiteTemplateMapEntry> entries;
        }

        #endregion
    }

    /// <summary>
    /// One editor row. SourceId is compared with the stringified template id or the %OTHER…% keys,
    /// and TargetId is compared with a target template's Name.
    /// </summary>
    [DataContract(Name = "SiteTemplateMapEntry", Namespace = "DRE")]
    public struct SiteTemplateMapEntry
    {
        [DataMember]
        public string SourceId;
        [DataMember]
        public string TargetId;
    }



}
